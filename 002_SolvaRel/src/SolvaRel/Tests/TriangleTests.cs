/*
 * Logs three weights for the position field whenever the inspector validates it. The weights
 * always sum to 1, since the three unit corner directions sum to zero; the origin gets 1/3 each.
 */
using UnityEngine;

namespace SolvaRel.Tests
{
    public class TriangleTests : MonoBehaviour
    {
        /// <summary>
        /// Declared first so it is set before the directions array reads it; in the other order the
        /// array would read 0.
        /// </summary>
        private static readonly float TriangleMiddleHeight = CalcTriangleMiddleHeight();
        
        private static readonly Vector3[] TriangleCornerDirections =
        {
            new Vector3(-TriangleMiddleHeight, 0f, 0.5f),
            new Vector3(0f, 0f, -1f),
            new Vector3(TriangleMiddleHeight, 0f, 0.5f)
        };

        public Vector3 position;
        
        private static float CalcTriangleMiddleHeight()
        {
            return Mathf.Sqrt(3f) / 2f;
        }

        private static Vector3 TriangleInfluences(Vector3 pos)
        {
            Vector3 influences = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float dot = Vector3.Dot(pos, TriangleCornerDirections[i]);
                // At (0, 0, 0.577) the dots are 0.289, -0.577 and 0.289, giving weights 0, 1 and
                // 0.
                influences[i] = (TriangleMiddleHeight / 3f - dot) / TriangleMiddleHeight;
            }

            return influences;
        }

        private void OnValidate()
        {
            Vector3 influences = TriangleInfluences(position);
            Debug.Log($"x:{influences.x} y:{influences.y} z:{influences.z}");
        }
    }
}
