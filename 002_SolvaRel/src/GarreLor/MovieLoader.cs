/*
 * Loads no file: this LoadResource overload records the path and at once runs the callback, with
 * no bytes read.
 */
namespace GarreLor
{
    internal class MovieLoader : ResLoader
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.Movie;
        }

        public virtual void LoadResource(string guid, string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            ExecuteDelegate();
        }
    }
}
