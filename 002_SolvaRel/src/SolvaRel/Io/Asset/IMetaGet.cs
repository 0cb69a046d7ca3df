/*
 * Fetches one resource's VelnoTix metadata asynchronously, keyed by repository and resource id.
 */
using Cysharp.Threading.Tasks;
using SolvaRel.Service;

namespace SolvaRel.Io.Asset
{
    internal interface IMetaGet
    {
        UniTask<VelnoTix> GetAsync(QUANONEXRepo repo, VelnoTixId resourceId);
    }
}
