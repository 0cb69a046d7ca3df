/*
 * Fetches metadata for a set of resource ids in one batch call, then builds one asset request per
 * id and sends them all concurrently. The batch response decides each request. Ids listed as
 * failed get an error request carrying the server's message. Ids listed as successes get a request
 * whose metadata comes from a one-item cache, so no second lookup is made. Progress and
 * DownloadSize are read from the per-asset requests, so both stay 0 until the batch call returns.
 * Any exception becomes IsError and Error instead of being thrown, and IsDone is set in every
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using SolvaRel.Main;
using SolvaRel.Service;
using SolvaRel.Service.Protocol;
using SolvaRel.Service.Query;
using SolvaRel.Tag;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SolvaRel.Io.Asset
{
	public class QUANONEXBatchAssetsRequest
	{
		private readonly List<QUANONEXAssetRequest> _requests;
		private readonly IContext _context;
		private readonly QUANONEXRepo _repo;
		private readonly VelnoTixId[] _resourceIds;
		private readonly FlagsChain _flagsChain;
		private readonly IMetaRequester _metaRequester;
		private BatchMetasRequestResponse _batchMetas;
		private bool _hasSend;

		public bool IsError { get; private set; }

		public string Error { get; private set; }

		public bool IsDone { get; private set; }

		/// <summary>
		/// The bytes downloaded so far over the total size of the assets found.
		/// </summary>
		public float Progress
		{
			get
			{
				long totalDownloadSize = DownloadSize;
				// Returns 0 instead of dividing by zero while no asset size is known.
				if (totalDownloadSize==0) return 0;
				
				long curDownloadSize = _requests.Sum(request => request.DownloadedSize);
				return (float) (curDownloadSize / (double) totalDownloadSize);
			}
		}

		/// <summary>
		/// Failed requests are left out of the total, and a request without an asset counts as size
		/// 0. Progress still sums downloaded bytes over every request, failed ones included.
		/// </summary>
		public long DownloadSize => _requests.Where(request => !request.IsError).Sum(request => request.Asset?.Size ?? 0);

		public IReadOnlyList<QUANONEXAssetRequest> AssetRequests => _requests;


		private QUANONEXBatchAssetsRequest(IContext context, QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, FlagsChain flagsChain)
		{
			_context = context ?? throw new ArgumentNullException("context");
			_repo = repo ?? throw new ArgumentNullException("repo");
			_flagsChain = flagsChain ?? throw new ArgumentNullException("flagsChain");
			if (resourceIds == null) throw new ArgumentNullException("resourceIds");
			_resourceIds = resourceIds.ToArray();
			if (_resourceIds.Length == 0) throw new ArgumentException("resourceIds");
			_requests = new List<QUANONEXAssetRequest>(_resourceIds.Length);
			_metaRequester = _context.GetService<IMetaRequester>();
		}

		public async UniTask SendRequestAsync()
		{
			// Only the first call sends. The flag is set before awaiting, so later calls return at
			// once, even while the first send is still running; callers should check IsDone.
			if (!_hasSend)
			{
				_hasSend = true;
				try
				{
					await SendRequestAsyncInternal();
				}
				catch (Exception e)
				{
					IsError = true;
					Error = "message: "+e.Message+" \n stack: "+e.StackTrace;
				}
				finally
				{
					IsDone = true;
				}
			}
		}

		private async UniTask SendRequestAsyncInternal()
		{
			// The batch result must be stored before any CreateRequest call, because every lookup
			// there reads it.
			_batchMetas = await _metaRequester.GetBatchAsync(_repo, _resourceIds);
			
			foreach (var resourceId in _resourceIds)
			{
				var request = CreateRequest(resourceId);
				_requests.Add(request);
			}

			var tasks = new UniTask[_requests.Count];
			for (int i = 0; i < _requests.Count; i++)
				tasks[i] = _requests[i].SendRequestAsync();
			
			await UniTask.WhenAll(tasks);
		}

		/// <summary>
		/// Failures are checked before successes, so an id in both lists gets an error request. An
		/// id in neither list throws KeyNotFoundException inside the building loop, so no request
		/// is sent and SendRequestAsync records the error.
		/// </summary>
		private QUANONEXAssetRequest CreateRequest(VelnoTixId resourceId)
		{
			foreach (BatchMetasRequestError errorRes in _batchMetas.fail)
			{
				if ((VelnoTixId)errorRes.resource_id == resourceId)
					return QUANONEXAssetRequest.Get(_context, CreateAssetLocator(resourceId), true, errorRes.error);
			}
			
			foreach (var meta in _batchMetas.success)
			{
				if ((VelnoTixId)meta.id != resourceId) continue;
				var resource = meta.Create();
				// Wraps the metadata already fetched, so any meta lookup through this cache
				// returns this resource without another call.
				var cache = new MetaCache(resource);
				return QUANONEXAssetRequest.Get(_context, CreateAssetLocator(resourceId), cache);
			}

			throw new KeyNotFoundException($"{resourceId}");
		}

		private AssetLocator CreateAssetLocator(VelnoTixId resourceId)
		{
			return new AssetLocator(_repo, resourceId, _flagsChain);
		}
		
		
		internal static QUANONEXBatchAssetsRequest Get(IContext context, QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds, FlagsChain flagsChain)
		{
			return new QUANONEXBatchAssetsRequest(context, repo, resourceIds, flagsChain);
		}
		
		
		
		/// <summary>
		/// Acts as an IMetaRequester holding one resource. GetAsync returns that resource whatever
		/// repo or id is asked for, and batch lookups throw NotSupportedException.
		/// </summary>
		private class MetaCache : IMetaRequester
		{
			private readonly VelnoTix _resource;

			public MetaCache(VelnoTix resource)
			{
				_resource = resource;
			}

			public UniTask<VelnoTix> GetAsync(QUANONEXRepo repo, VelnoTixId id)
			{
				return UniTask.FromResult(_resource);
			}

			public UniTask<BatchMetasRequestResponse> GetBatchAsync(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds)
			{
				throw new NotSupportedException();
			}
		}
	}
}
