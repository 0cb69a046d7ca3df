/*
 * Result wrapper whose Get returns an object that is already held in its public data field.
 */
namespace GarreLor
{
    class CacheResLoaderData : ResLoaderData
    {
        public object data;

        public override object Get()
        {
            return data;
        }
    }
}
