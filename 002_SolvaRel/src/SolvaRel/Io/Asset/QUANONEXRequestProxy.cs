using Cysharp.Threading.Tasks;
using SolvaRel.Io.Request;

namespace SolvaRel.Io.Asset
{
	/// <summary>
	/// Exposes an QUANONEXRequest as an IRequest. Sending calls its internal send directly.
	/// </summary>
	internal class QUANONEXRequestProxy : IRequest
	{
		private readonly QUANONEXRequest _request;

		public QUANONEXRequestProxy(QUANONEXRequest request)
		{
			_request = request;
		}

		public bool IsDone => _request.IsDone;

		public async UniTask SendRequestAsync()
		{
			await _request.SendRequestAsyncInternal();
		}
	}
}
