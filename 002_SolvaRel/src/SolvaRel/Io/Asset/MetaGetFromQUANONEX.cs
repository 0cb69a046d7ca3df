/*
 * Implements IMetaGet by forwarding each lookup to the injected meta requester and returning its
 * result unchanged; the requester is stored as given, without a null check.
 */
using Cysharp.Threading.Tasks;
using SolvaRel.Service;
using SolvaRel.Service.Query;

namespace SolvaRel.Io.Asset
{
	internal class MetaGetFromQUANONEX : IMetaGet
	{
		private readonly IMetaRequester _requester;

		public MetaGetFromQUANONEX(IMetaRequester requester)
		{
			_requester = requester;
		}
	
		public async UniTask<VelnoTix> GetAsync(QUANONEXRepo repo, VelnoTixId resourceId)
		{
			return await _requester.GetAsync(repo, resourceId);
		}
	}
}
