/*
 * Loads a Texture2D from an asset bundle through TABLoader, which keeps the first texture found;
 * tagged Texture2D.
 */
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// Texture2D 资源类型加载器
    /// </summary>
    internal class Texture2DABLoader : TABLoader<Texture2D>
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.Texture2D;
        }
    }
}
