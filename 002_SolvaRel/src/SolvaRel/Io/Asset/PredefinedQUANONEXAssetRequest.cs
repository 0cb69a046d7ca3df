/*
 * Asset request whose send step does nothing; the constructor only forwards context and locator to
 * the base.
 */
using Cysharp.Threading.Tasks;
using SolvaRel.Main;

namespace SolvaRel.Io.Asset
{
    class PredefinedQUANONEXAssetRequest : QUANONEXAssetRequest
    {
        public PredefinedQUANONEXAssetRequest(IContext context, AssetLocator assetLocator) : base(context, assetLocator)
        {
        }

        public override UniTask SendRequestAsync()
        {
            // Completed task, so awaiting returns at once.
            return UniTask.CompletedTask;
        }
    }
}
