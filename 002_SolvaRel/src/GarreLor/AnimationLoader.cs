/*
 * Two AnimationClip loaders over asset bundles: one keeps the first clip and is tagged Animation,
 * the other keeps all clips and is tagged AnimationArray.
 */
using UnityEngine;

namespace GarreLor
{
    internal class AnimationABLoader : TABLoader<AnimationClip>
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.Animation;
        }
    }

    internal class AnimationArrayABLoader : TABArrayLoader<AnimationClip>
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.AnimationArray;
        }
    }

}
