/*
 * Loader that reports VoxTerrain and inherits all of its loading from ResLoader.
 */
using GarreLor;

namespace GarreLor
{
    class VoxLoader : ResLoader
    {
        public override LoaderResType GetResType(){
            return LoaderResType.VoxTerrain;
        }
    }
}
