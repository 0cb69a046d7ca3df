/*
 * Fetches logos, 3D asset files and URL files for callers. It answers from the local file cache
 * when it can and otherwise from the server. Requests go through _downloadMgr for metadata
 * (GetMeta, GetMetas) and downloads, the cached Version is compared with the server's, and each
 * successful download is recorded in _cacheMgr under a relative path. GetLinkGuids walks a
 * resource's dependency tree, which IsResExist, CheckResNeedUpdate, PreDownLoad and
 * DelPreDownloadCache build on, and DownloadQueueMgr receives task entries, byte totals and
 * progress. Init must run first because it creates both managers, and results arrive through
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using SolvaRel.Service.Protocol;
using SolvaRel.Service;
using UnityEngine;
using SolvaRel.Config;
using SolvaRel.Main;

namespace GarreLor
{
	/// <summary>
	/// The state shared by every request is the two managers plus the IsOffline and IsCheckUpdate
	/// flags. These are public fields, so callers can switch modes between requests. Each fetch
	/// method reads the flags when it starts, before any callback runs.
	/// </summary>
	internal class ResFileMgr
	{

		/// <summary>
		/// Callback shapes used by the public methods: one file result, one logo result, a
		/// dependency list from GetLinkGuids, and the full result list of a logo batch.
		/// </summary>
		public delegate void GetFileFinished(DownloadData data);
        public delegate void GetLogoFinished(DelegateLogoData data);
		public delegate void GetLinkFinished(List<DownloadModel> linkModel);
        public delegate void GetLogosFinished(List<DelegateLogoData> listDatas);
		/// <summary>
		/// When true, GetAssetFilePrivate and CheckLogoData answer from the cache alone and make no
		/// server request. A missing file then gives an error result instead of a download.
		/// </summary>
		public bool IsOffline = false;
		/// <summary>
		/// Starts false and is set true by Init. While it is false, a cached logo
		/// (CheckLogoDataArgument) or a downloaded file found in the cache (GetAssetFile) is
		/// returned at once, with no metadata request and no version comparison.
		/// </summary>
		public bool IsCheckUpdate = false;

		/// <summary>
		/// Created and initialised with the CS host in Init. Every metadata request and download in
		/// this class goes through it, so SetInit and all fetch methods need Init to have run
		/// first.
		/// </summary>
		public DownloadMgr _downloadMgr = null;
		/// <summary>
		/// Holds the cache records and cache folders. It is set in Init and replaced with a fresh
		/// FileCacheMgr by ChangeCachePath.
		/// </summary>
		public IFileCacheMgr _cacheMgr = null;
		/// <summary>
		/// Makes Init a one-time call. Later calls with other hosts or paths change nothing, so
		/// hosts must then be changed with SetInit and the cache location with ChangeCachePath.
		/// </summary>
		private bool isInit = false;
        /// <summary>
        /// Looks the IConfig service up from Context.Instance on each access; nothing is stored.
        /// </summary>
        IConfig Config => Context.Instance.GetService<IConfig>();

		/// <summary>
		/// 初始化接口
		/// </summary>
		/// <param name="csHost">c+s请求地址</param>
		/// <param name="serverHost">媒体资产库访问服务地址</param>
		/// <param name="dataPath">数据保存路径</param>
		/// <param name="dbName">可自定义sql表名</param>
		/// <param name="fiddlerPort">绑定fiddler的端口</param>
		public void Init(string csHost, string serverHost, string dataPath, string dbName="", int fiddlerPort = 0)
		{
			// Only the first call does any work. The static host defaults are set before the
			// download manager is created and initialised, and then the cache manager is opened on
			// dataPath with the table name dbName.
			if (isInit == false)
			{
                InitEnv(csHost,serverHost);
                _downloadMgr = new DownloadMgr();
                _downloadMgr.Init(csHost);
                _cacheMgr = new FileCacheMgr();
                _cacheMgr.Init(dataPath, dbName);
				isInit = true;
				// Turning IsCheckUpdate on means that after Init, cached logos and files are
				// compared with the server before they are trusted.
				IsCheckUpdate = true;
			}
		}

		/// <summary>
		/// 单独设置域名信息，此接口不会初始化其他的任何信息
		/// </summary>
		/// <param name="csHost"></param>
		/// <param name="serverHost"></param>
		public void SetInit(string csHost, string serverHost)
		{
            // Updates the static host defaults and the download manager's CS host without touching
            // the cache or the flags. _downloadMgr must already exist, so Init has to come first.
            InitEnv(csHost, serverHost);
            _downloadMgr.SetInit(csHost);
		}

        private void InitEnv(string csHost, string serverHost)
        {
            // Both hosts are parsed with new Uri, which throws for a null string or a string that
            // is not an absolute URI. Bad hosts therefore fail here rather than at the first
            // request.
            QUANONEXRepo.DefaultQUANONEXHost = new Uri(serverHost);
            QUANONEXRepo.DefaultCSHost = new Uri(csHost);
        }

        /// <summary>
        /// 获取缩略图接口(内部优先检查本地是否存在的情况，异步)
        /// </summary>
        /// <param name="resourceId">Logo的parentId</param>
        /// <param name="finished">回调结果</param>
        /// <param name="progressAction">进度条回调</param>
        public void GetLogoFilePrivate(DownLoadLogoData logoInfo, GetLogoFinished finished = null,Action<DownloadProgress> progressAction = null)
        {
            // CheckLogoData answers at once for a null logoModel, an empty or malformed GUID, or
            // offline mode. Only when it returns false does the request go on to GetLogoFile,
            // which checks the cache and then the server. logoInfo itself must not be null,
            // because CheckLogoData reads logoInfo.logoModel straight away.
            DelegateLogoData callBackData = null;
            if (CheckLogoData(logoInfo, out callBackData))
            {
                if (finished != null)
                {
                    finished(callBackData);
                }
            }
            else
            {
                // The wrapper only guards against a null finished, which GetLogoFile also checks
                // before each call.
                GetLogoFile(logoInfo,delegate (DelegateLogoData data)
                {
                    if (finished != null)
                    {
                        finished(data);
                    }
                }, progressAction);
            }
        }

        /// <summary>
        /// 获取缩略图接口（无内部优先检查本地是否存在的情况，异步）
        /// </summary>
        /// <param name="resourceId">Logo的parentId</param>
        /// <param name="finished">回调结果</param>
        /// <param name="progressAction">进度条回调</param>
        public void GetLogoFile(DownLoadLogoData logoInfo, GetLogoFinished finished,
						 Action<DownloadProgress> progressAction = null)
        {
            // These four values come back from CheckLogoDataArgument and are captured by the
            // metadata callback below. The callback therefore sees the cache state from when the
            // request started, not from when the reply arrives.
            string localPath = "";
            DelegateLogoData callBackData = null;
            LogoCacheData logoCache;
            bool isLoalExits;
            // GetLogoFile does not run the parameter and offline checks of CheckLogoData; callers
            // that need them go through GetLogoFilePrivate. A true result here means a local copy
            // exists and IsCheckUpdate is off, so the cached logo is the answer and no request is
            // made.
            if (CheckLogoDataArgument(logoInfo, out callBackData,out localPath,out logoCache,out isLoalExits))
            {
                if (finished != null)
                {
                    finished(callBackData);
                }
                return;
            }
            // A non-null callBackData with a false result happens only for isAlwaysNew with a
            // local copy. The caller gets the local file at once, and the metadata and download
            // below then refresh it silently. The isAlwaysNew checks below return early so the caller is not
            // called a second time.
            if (callBackData != null)
            {
                if (finished != null)
                {
                    finished(callBackData);
                }
            }

            // Everything after this call runs in the metadata callback, asynchronously. The
            // request uses the logo's ResourceID, tenant and coverage exactly as given.
            _downloadMgr.GetMeta(logoInfo.logoModel.ResourceID, logoInfo.logoModel.Tenant_Id, logoInfo.logoModel.StrCoverage, (info, error) =>
                    {
                        // A reply counts as failed when there is no info, when info has no Assets,
                        // or when an error string is set. Any one of the three sends control into
                        // this fallback branch.
                        if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                        {
                            MyDebug.Log("下载缩略图网络出现错误：：：" + logoInfo.logoModel.ResourceID, LogType.Error);
                            // The NetResInfoMgr entry for this ResourceID is deleted on each path
                            // out of this callback, including inside the download callback. The
                            // next request for the same logo therefore fetches fresh metadata.
                            NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);

                            // The local copy was already delivered above, so no failure
                            // callback is sent here.
                            if (logoInfo.logoModel.isAlwaysNew && isLoalExits)
                            {

                                return;
                            }

                            // A local copy reaches this point only when isAlwaysNew is false, so
                            // the caller has had no answer yet. The local logo is then returned as
                            // a success, with its cached Version, even though the server could not
                            // be asked.
                            if (isLoalExits)
                            {
                                DownloadData loacalExitsInfo = new DownloadData(logoCache.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, logoCache.Version, localPath, "", ResStyle.NONE, true, "", "");
                                loacalExitsInfo.TaskID = logoInfo.taskID;
                                DelegateLogoData loaclDataSuccess = new DelegateLogoData(loacalExitsInfo, logoInfo.logoModel);
                                if (finished != null)
                                {
                                    finished(loaclDataSuccess);
                                }
                                return;
                            }
                            // With neither network nor a local copy, the result carries an error
                            // text, an empty LocalPath and ErrorCode NetError. Its Id comes from
                            // logoInfo, because no cache record exists.
                            DownloadData failInfo = new DownloadData(logoInfo.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, "", "",
                                                                     "网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题），本地查找不到对应的资源",
                                                                     ResStyle.NONE, true, "", "");
                            failInfo.TaskID = logoInfo.taskID;
                            failInfo.ErrorCode = ResFactoryErrorCode.NetError;
                            DelegateLogoData dataFail = new DelegateLogoData(failInfo, logoInfo.logoModel);
                            if (finished != null)
                            {
                                finished(dataFail);
                            }
                            return;
                        }

                        //本地存在，且不用检查更新
                        if (!logoInfo.logoModel.isAlwaysNew)
                        {
                            if (isLoalExits)
                            {
                                if (logoCache != null)
                                {
                                    //并且非强制更新，且本地版本与服务器一致
                                    if (logoCache.Version == info.Version || IsUpdateTimeEqual(logoCache.Version, info.Version))
                                     {
                                        DownloadData loacalExitsInfo = new DownloadData(logoCache.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, logoCache.Version, localPath, "", ResStyle.NONE, true, "", "");
                                        loacalExitsInfo.TaskID = logoInfo.taskID;
                                        DelegateLogoData loaclDataSuccess = new DelegateLogoData(loacalExitsInfo, logoInfo.logoModel);
                                        NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);
                                        if (finished != null)
                                        {
                                            finished(loaclDataSuccess);
                                            // This return sits inside the null check. With no
                                            // callback, control falls through to the block below,
                                            // which then returns when the versions match
                                            // as dates.
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        //优先检查本地，发现缓存存在，比较version，判断是否需要更新
                        {
                            //网络版本和本地一致
                            if ((logoCache != null && IsUpdateTimeEqual(logoCache.Version,info.Version)) && isLoalExits)
                            {
                                NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);
                                return;
                            }
                            else
                            {
                                //此时需要下载
                                string downDir = _cacheMgr.GetCacheDir(CachePath.LoGo);
                                //此时下载
                                _downloadMgr.DownloadLogoByGuid(logoInfo, downDir, delegate (DownloadData data)
                                      {
                                          NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);
                                          if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
                                          {
                                              //保存缓存信息
                                              try
                                              {
                                                  // The record stores a path relative to the cache
                                                  // root, made of cache/logo/ plus the downloaded
                                                  // file's name. A failure to save is logged as a
                                                  // warning and swallowed, so the caller still gets
                                                  // the download result.
                                                  _cacheMgr.SaveLogoCache(data.Id, data.Version, "cache/logo/" + GetFileName(data.LocalPath), logoInfo.logoModel);
                                              }
                                              catch (Exception ex)
                                              {
                                                  MyDebug.Log("GetLogoFile Exception:" + ex, LogType.Warning);
                                              }

                                          }

                                          // For isAlwaysNew with a local copy, the caller already
                                          // has a result from above, so the refreshed download
                                          // is cached but not reported.
                                          if (logoInfo.logoModel.isAlwaysNew &&
                                          isLoalExits)
                                          {
                                              return;
                                          }
                                          // The download result is passed on unchanged, whether it
                                          // succeeded or not; a failure reaches the caller through
                                          // data.Error inside DelegateLogoData.
                                          DelegateLogoData callBack = new DelegateLogoData(data, logoInfo.logoModel);
                                          if (finished != null)
                                          {
                                              finished(callBack);
                                          }
                                      });
                            }
                        }
                    });
        }

        /// <summary>
        /// 批量获取缩略图接口（无内部优先检查本地是否存在的情况，异步）
        /// </summary>
        /// <param name="resourceId">Logo的parentId</param>
        /// <param name="finished">回调结果</param>
        /// <param name="progressAction">进度条回调</param>
        public void GetLogoFilesBatch(string taskID, List<DownLoadLogoData> listLogoInfos, GetLogosFinished finished = null, Action<float> progressAction = null)
        {
            // listcallBack gets exactly one entry per input logo in the normal flow. The batch is
            // complete when listcallBack.Count equals listLogoInfos.Count, checked below.
            List<DelegateLogoData> listcallBack = new List<DelegateLogoData>();
            // Batch flow: each logo is settled locally if possible, the rest share one GetMetas
            // request, and those with a changed version or no local copy are downloaded one by
            // one. successCount counts results without an error and drives
            // ProgressCheck.ProgressBatchGet against the total number of logos.
            int successCount = 0;

            //先确定请求的网络日志数据
			List<string> reallyNeedNetInfo = new List<string>();
			// Kept in step with reallyNeedNetInfo. Each BatchLogoData carries the cache record,
			// local path and local-exists flag found before the request, so the metadata callback
			// can decide without looking at the cache again.
			List<BatchLogoData> listNeedGetNetInfo = new List<BatchLogoData>();
            string Coverage = "";
            string Tenant_Id = "";
            // Each logo passes up to two checks. CheckLogoData settles parameter errors and
            // offline mode, and CheckLogoDataArgument settles a cached logo when IsCheckUpdate is
            // off. Whatever neither settles goes to the metadata request.
            for (int i = 0; i < listLogoInfos.Count; i++)
            {
                var LogoInfo = listLogoInfos[i];
                DelegateLogoData callBackData = null;

                if (CheckLogoData(LogoInfo, out callBackData))
                {
                    if (string.IsNullOrEmpty(callBackData.data.Error))
                    {
                        successCount++ ;
                    }
                    listcallBack.Add(callBackData);
                }
                else
                {
                    string localPath = "";
                    DelegateLogoData callBack = null;
                    LogoCacheData logoCache = null;
                    bool isLoalExits = false;
                    if (CheckLogoDataArgument(LogoInfo, out callBack, out localPath, out logoCache, out isLoalExits))
                    {
                        if (string.IsNullOrEmpty(callBack.data.Error))
                        {
                            successCount++;
                        }
                        listcallBack.Add(callBack);
                    }
                    else
                    {
                        if (callBack != null)
                        {
                            // An isAlwaysNew logo with a local copy is reported and counted at
                            // once. It is still added to the metadata list below, so a newer
                            // version can be fetched in the background.
                            successCount++;
                            listcallBack.Add(callBack);
                        }
                        //作为中间类进行数据传输，带到之后的高层逻辑里面
						reallyNeedNetInfo.Add(LogoInfo.logoModel.ResourceID);
						listNeedGetNetInfo.Add(new BatchLogoData(logoCache,LogoInfo,localPath,isLoalExits));
                    }
                }
            }

            // The tenant and coverage of the first logo are used for the whole batch. The list
            // must therefore not be empty, and all logos are expected to share these values.
            Coverage = listLogoInfos[0].logoModel.StrCoverage;
            Tenant_Id = listLogoInfos[0].logoModel.Tenant_Id;
            // First progress report, made before any network work. An empty status marks an
            // in-between report, and "finish" marks the last one.
            ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count, taskID,"");


			// When every logo was settled locally, the batch completes synchronously, before
			// GetLogoFilesBatch returns.
			if (reallyNeedNetInfo.Count == 0)
            {
                ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count, taskID, "finish");
                if (finished != null)
                {
					finished(listcallBack);
                }
                return;
            }

            // Set for each logo in the outer loop to record whether its ID was found among the
            // successful replies. This decides whether the failure list is searched for it.
            bool isContinueFor = false;
            //此数据中存储了需要真正下载的资源（经过了第二层中的服务器判断资源有了更新）
            List<DownLoadLogoData> reallyNeedDownLoad = new List<DownLoadLogoData>();
			// Successful and failed replies are matched back to each pending logo by ID. Replies
			// for IDs that were not requested are never looked at, because the loops run over
			// listNeedGetNetInfo.
			_downloadMgr.GetMetas(reallyNeedNetInfo, Tenant_Id, Coverage, delegate (List<VelnoTix> successinfos, List<BatchMetasRequestError> failInfos, string error)
			{
				
				for (int i = 0; i < listNeedGetNetInfo.Count;i++ )
				{
					//第一层for
					var currUnit = listNeedGetNetInfo[i];
					//如果已知，那么直接进行判断
					isContinueFor = false;
					for (int j = 0; j < successinfos.Count; j++)
					{
						//第二层for
						var infoData = successinfos[j];
						// infoData.Id is turned into a string and compared with ResourceID by
						// string CompareTo. The two must agree in spelling and letter case for the
						// reply to match.
						if (infoData.Id.ToString().CompareTo(currUnit.LogoInfo.logoModel.ResourceID) == 0)
						{
							//说明请求的GUID在这里可以找到
							//非强制刷新且本地存在，版本一致时直接使用本地资源
									if (!currUnit.LogoInfo.logoModel.isAlwaysNew && currUnit.IsLocalExist)
									{
                                        if (currUnit.LogoCache != null)
                                        {
                                            // Unlike GetLogoFile, the batch compares versions only
                                            // as plain strings, with no date parsing. The local
                                            // answer carries the cached Id and an empty Version.
                                            if (currUnit.LogoCache.Version == infoData.Version)
                                        {
											DownloadData successData = new DownloadData(currUnit.LogoCache.Id, currUnit.LogoInfo.logoModel.ResourceID, LODValue.LOD0,
																				 "", currUnit.LocalPath, "", ResStyle.NONE, true, "","");
											successData.TaskID = currUnit.LogoInfo.taskID;
											DelegateLogoData successLogo = new DelegateLogoData(successData, currUnit.LogoInfo.logoModel);
                                            NetResInfoMgr.Instance.DeleteNetInfo(currUnit.LogoInfo.logoModel.ResourceID);
											successCount++;
											listcallBack.Add(successLogo);
										}
                                        }

									}
								//版本不同或者本地不存在时需要下载
								if ((currUnit.LogoCache != null && currUnit.LogoCache.Version != infoData.Version) || (!currUnit.IsLocalExist))
								{
									// A download is queued when the cached version differs or
									// there is no local file. A local file implies a cache record,
									// because LocalLogoExists returns false for a null record. The
									// local-exists flag is copied onto the DownLoadLogoData so the
									// download callback can tell a background refresh from a first
									// download.
									currUnit.LogoInfo.IsLocalExist = currUnit.IsLocalExist;
									reallyNeedDownLoad.Add(currUnit.LogoInfo);
								}
								else
								{
									// Nothing to download: the metadata is dropped here, as after a
									// download, so the next call asks the server again.
									NetResInfoMgr.Instance.DeleteNetInfo(currUnit.LogoInfo.logoModel.ResourceID);
								}
								// Once an ID is found in successinfos, failInfos is not searched
								// for it, nor successinfos again.
								isContinueFor = true;
								break;
						}
						else
						{
							//此时说明当前的logo路径在服务器返回的数组结构中没有找到
							continue;
						}
					}

					if (isContinueFor)
					{
						//此时直接进入下一个while逻辑
						continue;
					}
					// An ID in neither list (the request itself failed) is handled as a failed one.
					if (!failInfos.Exists(f => f.resource_id.CompareTo(currUnit.LogoInfo.logoModel.ResourceID) == 0))
					{
						// The request-level error text is attached to the added entry. A logo
						// missing from both lists then goes through the failure handling below
						// like any failed ID.
						failInfos.Add(new BatchMetasRequestError { resource_id = currUnit.LogoInfo.logoModel.ResourceID, error = error });
					}
					//此时说明当前的logo路径在服务器返回的数组结构中没有找到
					for (int failNum = 0; failNum < failInfos.Count; failNum++)
					{
						BatchMetasRequestError failData = failInfos[failNum];
						if (failData.resource_id.CompareTo(currUnit.LogoInfo.logoModel.ResourceID) == 0)
						{
							//说明请求的GUID在这儿，此时应该区分操作
							if (currUnit.LogoInfo.logoModel.isAlwaysNew && currUnit.IsLocalExist)
							{
								// An isAlwaysNew logo with a local copy was reported before the
								// request, so a failed lookup adds nothing for it. continue moves
								// on to the remaining failure entries.
								continue;
							}
							//此时队列请求到服务器的路径中没有找到对应的Logo
							//此时的情况为：1 本地已经检查过了，不能去强制刷新，继续使用本地资源
							//2 强制刷新 强制更新  但是服务器上没有搜索到对应的资源
							//此时不在判断isAlways，如果不存在，给上失败信息进行回调					
							if (currUnit.IsLocalExist)
							{
								// IsLocalExist implies that LogoCache is non-null, so its Id can
								// be read here. The local logo is counted as a success although
								// its version could not be checked.
								DownloadData successData = new DownloadData(currUnit.LogoCache.Id, currUnit.LogoInfo.logoModel.ResourceID, LODValue.LOD0,
																	  "", currUnit.LocalPath, "", ResStyle.NONE, true, "", "");
								successData.TaskID = currUnit.LogoInfo.taskID;
								DelegateLogoData successLogo = new DelegateLogoData(successData, currUnit.LogoInfo.logoModel);
								successCount++;
								listcallBack.Add(successLogo);
							}
							else
							{
								// A logo with neither metadata nor a local file is added as a
								// NetError failure. It does not raise successCount, but it still
								// counts towards listcallBack reaching the batch size.
								DownloadData failData2 = new DownloadData(currUnit.LogoInfo.Id, currUnit.LogoInfo.logoModel.ResourceID, LODValue.LOD0, "", "",
																							 "网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题），本地查找不到对应的资源",
																							 ResStyle.NONE, false, "","");
								failData2.TaskID = currUnit.LogoInfo.taskID;
								failData2.ErrorCode = ResFactoryErrorCode.NetError;
								DelegateLogoData dataFail = new DelegateLogoData(failData2, currUnit.LogoInfo.logoModel);
								listcallBack.Add(dataFail);
							}
							break;
						}
					}
				}
                                        // Progress after the metadata pass reflects only cached
                                        // and local answers; each download updates it again as it
                                        // finishes.
                                        ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count,taskID, "");
                                        // When nothing needs downloading, or every download left is
                                        // a silent refresh of a local copy already reported, the batch
                                        // finishes here; those refreshes still run below.
                                        if (reallyNeedDownLoad.Count == 0 || listcallBack.Count == listLogoInfos.Count)
                                        {
                                            ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count,taskID, "finish");
                                            if (finished != null)
                                            {
												finished(listcallBack);
											}
											// If downloads remain after finished was called, they
											// are background refreshes. The loop below still
											// starts them, and their callbacks return before
											// adding anything to listcallBack.
											if (reallyNeedDownLoad.Count == 0)
												return;
                                        }


				// Downloads are started together, one per logo, without waiting for each other, so
				// their callbacks may arrive in any order.
				string downDir = _cacheMgr.GetCacheDir(CachePath.LoGo);
				//此时开始真正的下载
				for (int num = 0; num < reallyNeedDownLoad.Count; num++)
				{
					//局部变量不能用i/num 进行操作，存在闭包递归风险
					DownLoadLogoData dataDownLoad = reallyNeedDownLoad[num];
					// Each finished download adds one result and re-checks the count. Example: 5
					// logos, of which 2 are answered from cache, 1 fails the lookup and 2 are
					// downloaded, give 3 results after the metadata pass. The second download to
					// finish brings listcallBack to 5, and finished is called once.
					_downloadMgr.DownloadLogoByGuid(dataDownLoad, downDir, delegate (DownloadData data)
					{
                       

						//这个时候应该要删除cs保存的数据缓存
						NetResInfoMgr.Instance.DeleteNetInfo(dataDownLoad.logoModel.ResourceID);

						if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
						{
							//保存缓存信息
							try
							{
								// The file is recorded under cache/logo/ plus its name only when
								// the download produced a path and no error. A save failure is
								// logged and does not stop the result being reported.
								_cacheMgr.SaveLogoCache(data.Id, data.Version, "cache/logo/" + GetFileName(data.LocalPath), dataDownLoad.logoModel);
							}
							catch (Exception ex)
							{
								MyDebug.Log("GetLogoFile Exception:" + ex, LogType.Warning);
							}
						}
						//假如此时是isAlway模式
						if (dataDownLoad.logoModel.isAlwaysNew && dataDownLoad.IsLocalExist)
						{
							//已经下载成功，此时不作回调处理处理
							return;
						}
						// Only error-free downloads raise successCount, so the progress fraction
						// can stay below 1 when the batch finishes with failures.
						if (string.IsNullOrEmpty(data.Error))
						{
							successCount++;
						}
						DelegateLogoData callBack = new DelegateLogoData(data, dataDownLoad.logoModel);
						listcallBack.Add(callBack);
						ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count, taskID,"");
						//对循环结果做出判断，看看是否是所有的请求均已完成
						if (listcallBack.Count == listLogoInfos.Count)
						{
							ProgressCheck.ProgressBatchGet(progressAction, successCount, listLogoInfos.Count, taskID, "finish");
							if (finished != null)
							{
								finished(listcallBack);
							}
						}
					});
				}
			});
        }

        /// <summary>
        /// 私有下载3D文件
        /// </summary>
        /// <param name="model">模型信息</param>
        /// <param name="finished">回调函数</param>
        /// <param name="isAlwaysDown">是否总是下载</param>
        /// <param name="progressAction">进度条回调</param>
        public void GetAssetFilePrivate(string taskID, DownloadModel model, GetFileFinished finished, bool isAlwaysDown,
								 Action<DownloadProgress> progressAction = null)
        {

            // Validation order: a null model is answered first, and only when a callback exists.
            // Then an empty ResourceId is checked, then a ResourceId that IsGuid rejects; these
            // last two only set paramError.
            string paramError = "";

            // A null model is reported only when finished is given. Without a callback, model is
            // dereferenced just below and throws.
            if (model == null)
            {
                MyDebug.Log("传入的Model为null !", LogType.Warning);
                if (finished != null)
                {
                    DownloadData paraData = new DownloadData("", "", LODValue.LOD0, "", "", "传入的Model为null ", ResStyle.NONE, false, "","");
                    paraData.ErrorCode = ResFactoryErrorCode.ParameterError;
					paraData.TaskID = taskID;
                    if (progressAction != null)
                    {
                        DownloadProgress paraProgress = new DownloadProgress(delegate ()
                        {
                            return 0;
                        });
                        progressAction(paraProgress);
                    }
                    if (finished != null)
                    {
                        finished(paraData);
                    }
                    return;
                }
            }

            if (string.IsNullOrEmpty(model.ResourceId))
            {
                paramError = "资源GUID为空";
                MyDebug.Log(paramError, LogType.Error);
            }
            else
            {
                if (!IsGuid(model.ResourceId))
                {
                    paramError = "传入的GUID不符合规范:::" + model.ResourceId;
                    MyDebug.Log(paramError, LogType.Error);
                }
            }
            // The error result is sent only when finished is set. Without a callback, an invalid
            // ResourceId is not answered here, and control goes on into the offline or online
            // branch.
            if (finished != null && !string.IsNullOrEmpty(paramError))
            {
                DownloadData paraData = new DownloadData("", model.ResourceId, model.Lod, "", "", paramError, model.resStyle, false, "","");
                paraData.ErrorCode = ResFactoryErrorCode.ParameterError;
				paraData.TaskID = taskID;
                // Before the parameter error is delivered, the progress callback receives a
                // DownloadProgress whose delegate returns 0.
                if (progressAction != null)
                {
                    DownloadProgress paraProgress = new DownloadProgress(delegate ()
                    {
                        return 0;
                    });
                    progressAction(paraProgress);
                }
                if (finished != null)
                {
                    finished(paraData);
                }			
            }
            else if (IsOffline)
            {
                // Offline mode reads only the cache. GetFilePathByResourceId returns a path only
                // for an existing file, and an empty path becomes the error 资源不存在 with ErrorCode
                // ParameterError.
                string localPath = GetFilePathByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle,model.ExactMatch);

                DownloadData data = new DownloadData(model.Id, model.ResourceId, model.Lod, "", localPath,
                                                     string.IsNullOrEmpty(localPath) ? "资源不存在" : "",
                                                     model.resStyle, false, "","");
                if (!string.IsNullOrEmpty(data.Error))
                {
                    data.ErrorCode = ResFactoryErrorCode.ParameterError;
                }
				data.TaskID = taskID;
                if (finished != null)
                {
                    finished(data);
                }
                // In offline mode, progress is reported after finished and only when the file was
                // found.
                if (progressAction != null && string.IsNullOrEmpty(data.Error))
                {
                    DownloadProgress progress = new DownloadProgress(delegate ()
                    {
                        return 0;
                    });
                    progressAction(progress);
                }
            }
            else
            {
                // Online requests go through GetAssetFile as a single download, so its size is
                // added to the task's byte total there.
                GetAssetFile(taskID, model.Id, model, delegate (DownloadData data)
                {
                    if (finished != null)
                    {
                        finished(data);
                    }
                }, isAlwaysDown, InterFaceType.SingleDownLoad);
            }

        }

        /// <summary>
        /// 获取3D文件接口，优先级为名字表——>本地文件是否存在，无此文件的话通过服务端查找资源，下载，
        /// （isAlwaysDown：表示是否一定要先进行服务器端资源查询，要的话为true，不要的话为false）
        /// </summary>
        /// <param name="id">资源标识符</param>
        /// <param name="finished">回调结果</param>
        /// <param name="isAlwaysDown">是否直接下载</param>
        /// <param name="interfaceType">调用的接口类型</param>
        public void GetAssetFile(string q_taskID ,string id, DownloadModel model, GetFileFinished finished, bool isAlwaysDown,InterFaceType interfaceType)
        {
            // Order of decisions: validate the GUID, then look in the cache. A cached file is
            // returned when its record is IsLocal or IsCheckUpdate is off; otherwise the server is
            // asked and the cached Version compared with its Version, and the file is downloaded
            // when they differ or it is missing. interfaceType changes only the bookkeeping with
            // DownloadQueueMgr and the handling of combined config resources.
            string paramError = "";
            if (model == null || string.IsNullOrEmpty(model.ResourceId))
            {
                paramError = "资源GUID为空";
                MyDebug.Log(paramError, LogType.Warning);
            }
            else
            {
                if (!IsGuid(model.ResourceId))
                {
                    paramError = "传入的GUID不符合规范:::" + model.ResourceId;
                    MyDebug.Log(paramError, LogType.Error);
                }
            }
            if (!string.IsNullOrEmpty(paramError))
            {
                // Parameter errors carry empty IDs and LOD0 rather than the model's values,
                // because model may be null here.
                DownloadData data = new DownloadData("", "", LODValue.LOD0, "", "", paramError, ResStyle.NONE, false, "","");
                data.ErrorCode = ResFactoryErrorCode.ParameterError;
                data.TaskID = q_taskID;
                if (finished != null)
                {
                    finished(data);
                }
                return;
            }

            // The lookup passes empty platform and version strings and honours model.ExactMatch.
            // The same arguments are used whenever the cache is queried again below.
            FileCacheData cacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod,model.resStyle, model.ExactMatch);
            string fileapath = "";
            //读取是否存在本地缓存文件，存在的话，且isAlwaysDown为false,直接返回结果
            bool isLoalExits = IsLocalFileExists(cacheData, out fileapath);
            // A cache hit needs both a record and an existing file on disk. A record whose file
            // was deleted counts as missing and leads to the server branch.
            if (isLoalExits && cacheData != null)
            {
                // Records flagged IsLocal are returned without a server request and with an empty
                // Version. The result uses the id argument, not the record's Id.
                if (cacheData.IsLocal)
                {
                    DownloadData data = new DownloadData(id, model.ResourceId, model.Lod, "", fileapath, "",
                                                              model.resStyle, false,"","");
                    data.TaskID = q_taskID;
                    if (finished != null)
                    {
                        finished(data);
                    }
                    return;
                }
                // With update checks off, a cached file is trusted as it is. For pre-download and
                // batch calls, its size is first registered with the queue from the metadata
                // NetResInfoMgr already holds, and that entry is then dropped.
                if(IsCheckUpdate == false)
                {
                    if (interfaceType.CompareTo(InterFaceType.PreDownLoad) == 0 || interfaceType.CompareTo(InterFaceType.BatchDownLoad) == 0)
                    {
                        //向下载队列中插入此资源的预下载必要信息
                        UpdatePreDownData(q_taskID, model, interfaceType);
                        NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                    }
                    // The result carries the record's Id, Version, Platform and Category, so the
                    // caller can see which cached variant was chosen.
                    DownloadData data = new DownloadData(cacheData.Id, model.ResourceId, model.Lod, cacheData.Version, fileapath, "",
                                                         model.resStyle, true, cacheData.Platform, cacheData.Category);
                    data.TaskID = q_taskID;
                    if (finished != null)
                    {
                        finished(data);
                    }
                    return;
                }
                else //强制刷新情况下，比较键值对，如果版本一致的情况，那么直接返回，不一致的话执行接下来的逻辑
                {
                    // With a forced refresh and a local copy, the caller gets the local file now
                    // and queue progress for the task is stopped. The metadata request below still
                    // runs to refresh the file, and the isAlwaysDown checks below suppress a second callback.
                    if (isAlwaysDown)
                    {

                        if (interfaceType.CompareTo(InterFaceType.PreDownLoad) == 0 || interfaceType.CompareTo(InterFaceType.BatchDownLoad) == 0)
                        {
                            //向下载队列中插入此资源的预下载必要信息
                            UpdatePreDownData(q_taskID, model, interfaceType);
                        }
                        //不继续更新下载进度条
                        DownloadQueueMgr.Instance.SetProgressNull(q_taskID);
                        DownloadData loacalExitsInfo = new DownloadData(cacheData.Id, model.ResourceId, model.Lod, cacheData.Version, fileapath, "", model.resStyle, true, cacheData.Platform,cacheData.Category);
                        loacalExitsInfo.TaskID = q_taskID;
                        if (finished != null)
                        {
                            finished(loacalExitsInfo);
                        }
                    }
                }
            }
            // Reached when there is no usable local copy, when update checks are on without a
            // forced refresh, or after a forced refresh has already answered. The request uses
            // RequestResourceID, which for dependencies built by ParsingInfo is the parent ID, a
            // caret and the dependency GUID. Cache lookups here use ResourceId.
            _downloadMgr.GetMeta(model.RequestResourceID, model.Tenant_Id, model.StrCoverage, delegate (VelnoTix info, string error)
            {
                if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                {
                    MyDebug.Log("(下载资源)此GUID请求网络失败：：：" + model.ResourceId, LogType.Error);
                    NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);

                    // The local copy was already reported above, so a failed refresh stays
                    // silent.
                    if (isAlwaysDown && isLoalExits)
                    {
                        return;
                    }

                    // After a network failure with a local copy and no forced refresh, the local
                    // file is returned as a success. Unlike the IsCheckUpdate-off path, this
                    // result uses the id argument as its Id.
                    if (isLoalExits && !isAlwaysDown)
                    {
                        DownloadData loacalExitsInfo = new DownloadData(id, model.ResourceId, model.Lod, cacheData.Version, fileapath, "", model.resStyle, false, cacheData.Platform, cacheData.Category);
                        loacalExitsInfo.TaskID = q_taskID;
                        if (finished != null)
                        {
                            MyDebug.Log("网络请求异常，使用本地资源 === ", LogType.None);
                            finished(loacalExitsInfo);
                        }
                        return;
                    }
                    // Without network and without a local copy, the caller gets a NetError result
                    // carrying the model's ResourceId, Lod and resStyle.
                    DownloadData failInfo = new DownloadData(id, model.ResourceId, model.Lod, "", "",
                                                             "网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题），本地查找不到对应的资源",
                                                             model.resStyle, false, "","");
                    failInfo.ErrorCode = ResFactoryErrorCode.NetError;
                    failInfo.TaskID = q_taskID;
                    if (finished != null)
                    {
                        finished(failInfo);
                    }

                    return;
                }
                if (interfaceType.CompareTo(InterFaceType.SingleDownLoad) == 0)
                {
                    QUANONEXAsset storge = null;
                    string linkUrl = "";
                    // For single downloads, the size of the asset that GetAssetStorage selects is
                    // added to the task's byte total. The asset is chosen by category, Lod, style
                    // and ExactMatch; if none matches, nothing is added.
                    UtilityMethod.GetAssetStorage(info, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch, out linkUrl, out storge);
                    if (storge != null)
                    {
                        DownloadQueueMgr.Instance.UpdateBatchProgressBytes(q_taskID, storge.Size);
                    }
                }
				//判断是否为配置文件在这里至关重要，因为下面会进行调用
				if (interfaceType.CompareTo(InterFaceType.PreDownLoad) == 0 && IsCombineRes(info.Assets))
				{
					//假如此时是一个config情况，此时应该加载结果为xml的情况
					string oldCateGory = model.VrLifeCategory;
					string localPath = "";
					// Combined config resources in pre-download mode need a separate config file,
					// looked up exactly under category CONFIG_FILE. It is downloaded when its
					// record or file is missing, or when its date differs from the server's
					// Version.
					FileCacheData cacheConfigData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, FileCategory.CONFIG_FILE.ToString(), "", "", model.Lod, model.resStyle, true);
					bool localConfigExist = IsLocalFileExists(cacheConfigData, out localPath);
					if (cacheConfigData == null || !IsUpdateTimeEqual(cacheConfigData.Version, info.Version) || !localConfigExist)
					{
						string downDir = _cacheMgr.GetCacheDir(CachePath.File);
                        // The config file gets a fresh GUID as the Id of its cache record,
                        // independent of the model's Id.
                        string Id = Guid.NewGuid().ToString();
						//此时下载
						model.VrLifeCategory = "CONFIG_FILE";
                        // The config download is started and not awaited. Its callback only saves
                        // the cache record, and handling of the main file continues as soon as
                        // this call returns.
                        _downloadMgr.DownloadAssetByGuid(q_taskID,Id, model, downDir, delegate (DownloadData data)
						{
							if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
							{
								_cacheMgr.SaveFileCache(Id, model.ResourceId, "cache/file/" + GetFileName(data.LocalPath), model.Lod, model.resStyle, data.VrLifeCategory, "", data.Version, "", false);
							}
						});
					}
					// The category is restored, and ExactMatch is set to true on the caller's
					// model and stays so after this method. The main file is then looked up again
					// exactly, replacing the earlier cache result and local-exists flag.
					model.VrLifeCategory = oldCateGory;
					model.ExactMatch = true;
                    cacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle, true);
                    isLoalExits = IsLocalFileExists(cacheData, out fileapath);
				}
				//网络版本和本地一致
				if (cacheData != null && (cacheData.Version == info.Version || IsUpdateTimeEqual(cacheData.Version, info.Version)))
                {
                   
                    // A matching version with a local file and no forced refresh means the cached
                    // file is the answer. For pre-download and batch calls, the fresh info is
                    // handed to UpdatePreDownData so the queue records the asset size without
                    // another metadata lookup.
                    if (isLoalExits && !isAlwaysDown)
                    {
						if (interfaceType.CompareTo(InterFaceType.PreDownLoad) == 0 || interfaceType.CompareTo(InterFaceType.BatchDownLoad) == 0)
						{
                            //向下载队列中插入此资源的预下载必要信息
                            UpdatePreDownData(q_taskID, model, interfaceType, info.Assets, info);
						}
						DownloadData successData = new DownloadData(cacheData.Id, model.ResourceId, model.Lod, cacheData.Version, fileapath, "", model.resStyle, true, cacheData.Platform, cacheData.Category);
						successData.TaskID = q_taskID;
						// The metadata entry is dropped before the answer is delivered. When
						// finished is null, control falls through to the date check below, which
						// ends the request if the dates match.
						NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                        if (finished != null)
                        {
                            finished(successData);
                            return;
                        }
                    }
				}
				//经过上面的判断，此时的情况为  1是config 如果本地文件不存在，已经进行下载
                //假如不是config文件，直接进行判断，允许到这里的情况为1version不同 或者 2version相同，但是本地文件不存在
                //判断是否需要下载或者更新本地的资源
                if ((cacheData != null && IsUpdateTimeEqual(cacheData.Version, info.Version)) && isLoalExits)
                {
                    // A date match with a local file ends the request silently. This is the path
                    // for a forced refresh over an unchanged local copy, which was answered before
                    // the request.
                    NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                    return;
                }
                else
                {
                    //此时需要下载
                    string downDir = _cacheMgr.GetCacheDir(CachePath.File);
                    //此时下载
                    _downloadMgr.DownloadAssetByGuid(q_taskID,id, model, downDir, delegate (DownloadData data)
                    {
                        // After a successful download, the saved record uses the id argument as
                        // its Id and stores the path as cache/file/ plus the file name. It takes
                        // its category and version from data.
                        NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                        if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
                        {

                            _cacheMgr.SaveFileCache(id, model.ResourceId, "cache/file/" + GetFileName(data.LocalPath), model.Lod, model.resStyle, data.VrLifeCategory, "", data.Version, "", false);
                        }
                        // A forced refresh over an existing local copy was already answered
                        // above, so the new result is cached but not reported.
                        if (isAlwaysDown && isLoalExits)
                        {
                            return;
                        }

                        if (finished != null)
                        {
                            finished(data);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// 批量下载多个文件
        /// </summary>
        /// <param name="taskID">表示总的队列任务ID，用于下载的时候进行打包调用</param>
        /// <param name="finished">返回结果DownloadData列表</param>
        /// <param name="isAlwaysDown">是否是强制刷新的情况</param>
        /// <param name="bPreDownload">标记其是否为预下载模式</param>
        /// <param name="isTwoCallback">该参数在预下载模式下生效，用于非预下载总接口，内部防止预下载模式冲掉当前次下载的模型</param>
        public void GetAssetFiles(string taskID, List<DownloadModel> models, GetFilesFinished finished, bool isAlwaysDown, bool bPreDownload,bool isTwoCallback = false)
        {
            // A null or empty list is answered with null, not with an empty list.
            if (models == null || models.Count == 0)
            {
                if (finished != null)
                {
                    finished(null);
                }
                return;
            }
            // needDown collects results in the order the callbacks arrive, not in the order of
            // models.
            List<DownloadData> needDown = new List<DownloadData>();
            // The expected count is fixed before any request starts, and both completion checks
            // compare against it.
            int tmpModelCount = models.Count;
            // Outside pre-download mode, the total size is fetched first with GetTotalBytes in
            // lenient mode. A missing asset there clears bCountCorrect instead of failing the
            // whole batch.
            if (!bPreDownload)//在非预下载模式下，需要其结果百分百
            {
                //在单进度条模式下，在进行了获取文件大小后，将progress下载进度条设置为null，（避免因为内部的百分比进度条使得进度倒退）
                //然后battProgresspercent进度条进行同步实时更新，让一切开始、进行、最后结束都只让batchProgress进行分配
                GetTotalBytes(models, delegate (ResFileSizeData result)
                {
                    // A failed size lookup ends the batch with an empty list and starts no
                    // downloads.
                    if (result == null || !result.isSuccess)
                    {
                        List<DownloadData> listInfos = new List<DownloadData>();
                        if (finished != null)
                        {
                            finished(listInfos);
                        }
                        return;
                    }
                    
                    else
                    {
                        // bCountCorrect means every model had a known size. Otherwise progress
                        // moves by file count instead of bytes (below).
                        if (result.bCountCorrect)
                        {
                            // When every size is known, the task's byte total is set once here,
                            // and progress comes from the bytes the downloads report. Otherwise
                            // progress advances by file count below.
                            DownloadQueueMgr.Instance.UpdateBatchProgressBytes(taskID, result.bytes);
                        }                        
                        int successCount = 0;
                        // comeBackCount counts every result and decides completion; successCount
                        // counts only error-free results and feeds progress.
                        int comeBackCount = 0;
                        for (int i = 0; i < models.Count; i++)
                        {
                            //在请求进度条中下载字节进行有效设置之后，之后的
                            GetAssetFile(taskID, models[i].Id, models[i], delegate (DownloadData infoDatas)
                            {
                                comeBackCount++;
                                // In two-callback mode, only results whose isLocalNew flag is
                                // false are kept. The list passed to finished can then be shorter
                                // than models.
                                if (isTwoCallback)
                                {

                                    //假如是二次回调模式，只返回在服务器上有资源更新，并且本地需要进行覆盖的数据
                                    if (!infoDatas.isLocalNew)
                                    {
                                        needDown.Add(infoDatas);
                                    }
                                }
                                else
                                {
                                    needDown.Add(infoDatas);
                                }
                                if (string.IsNullOrEmpty(infoDatas.Error))
                                {
                                    successCount++;
                                }
                                if (!result.bCountCorrect)
                                {
                                    //这种模式下每次请求结束后，进度条应该加载百分制步长，其进度条数据
                                    DownloadQueueMgr.Instance.UpdateBatchProgressBySpecial(taskID, successCount, tmpModelCount, null);
                                }
                                // When every file succeeded, the count-based progress is pushed
                                // once more, in byte mode too.
                                if (successCount.CompareTo(tmpModelCount) == 0)
                                {
                                    DownloadQueueMgr.Instance.UpdateBatchProgressBySpecial(taskID, successCount, tmpModelCount, null);
                                }
                                //for循环返回数据次数冲冲刺完成时执行回调函数
                                if (tmpModelCount == comeBackCount)
                                {
                                    // Example: three models of which one fails give comeBackCount
                                    // 3 and successCount 2. The batch then finishes with three
                                    // results, fewer in two-callback mode, and reports 2 of 3.
                                    // finished is called directly here, so it must be given.
                                    ProgressCheck.ProgressBatchGet(null, successCount, tmpModelCount, taskID,"finish");
                                    finished(needDown);
                                }

                            }, isAlwaysDown,InterFaceType.BatchDownLoad);
                        }
                    }
                }, false);
            }
            else
            {
                // Pre-download mode skips the size lookup and tags each request as PreDownLoad.
                // Every result is added, so completion is reached when needDown holds one entry
                // per model.
                for (int i = 0; i < models.Count; i++)
                {
                    //这种模式应该列入数组直接进行处理
                    GetAssetFile(taskID, models[i].Id, models[i], delegate (DownloadData infoDatas)
                   {
                       needDown.Add(infoDatas);
                       //for循环返回数据次数冲冲刺完成时执行回调函数
                       if (tmpModelCount == needDown.Count)
                       {
                           finished(needDown);
                       }
                   }, isAlwaysDown, InterFaceType.PreDownLoad);
                }
            }

        }

        /// <summary>
        /// 按照url下载文件的方式
        /// </summary>
        /// <param name="taskID">一张下载的表id</param>
        /// <param name="id">插入任务的每项id</param>
        /// <param name="url">表示URL地址</param>
        /// <param name="finished">回调函数</param>
        /// <param name="isAlwaysDown">是否直接下载传入的URL</param>
        /// <param name="progressAction">进度条回调</param>
        public void GetFileByUrl(string taskID, string id, string url, GetFileFinished finished, bool isAlwaysDown, bool important, ResStyle resStyle,
                                 Action<DownloadProgress> progressAction = null)
        {
            string localPath = "";
            // The URL itself is the cache key. The local lookup uses category NONE, the running
            // platform and LOD0, and isAlwaysDown skips the cache and downloads again.
            if (!isAlwaysDown && IsLocalFileExist(url, "", "", LODValue.LOD0, out localPath, resStyle))
            {
                DownloadData data = new DownloadData(id, url, LODValue.LOD0, "", localPath, "", resStyle, false, "","");
                data.TaskID = taskID;
                if (finished != null)
                {
                    finished(data);
                }
            }
            else
            {
                string downDir = _cacheMgr.GetCacheDir(CachePath.Other);
                // URL downloads go to the Other folder and are recorded under cache/other/ with
                // the URL as ResourceId. Because such an ID does not pass IsGuid,
                // GetAllUrlFileInfo later picks these records out.
                _downloadMgr.DownloadByUrl(taskID, id, url, downDir, delegate (DownloadData data)
                {
                    if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
                    {
                        
                        _cacheMgr.SaveFileCache(id, url, "cache/other/" + GetFileName(data.LocalPath),
                                                LODValue.LOD0, resStyle, "", "", "", "", false);
                    }
                    if (finished != null)
                    {
                        finished(data);
                    }
                }, resStyle);
            }
        }

        /// <summary>
        /// 获取下载百分比
        /// </summary>
        /// <param name="existFiles">已经完成下载的文件个数</param>
        /// <param name="totalFiles">所有需要检查文件个数</param>
        /// <returns>百分比进度</returns>
        public float DownLoadListProgress(int existFiles, int totalFiles)
        {
            float existCount = existFiles;
            float totalCount = totalFiles;

            // A total below 1 returns 0 instead of dividing by zero.
            if (totalCount < 1)
            {
                return 0;
            }
            // The fraction is capped at 1 and rounded to two places. For example, 3 of 7 gives
            // 0.4285… and returns 0.43, and 9 of 7 returns 1.
            float p = Math.Min((existCount / totalCount), 1);

            return (float)Math.Round(p, 2);
        }

        /// <summary>
        /// 查看是否本地已经存在下载过
        /// </summary>
        /// <param name="model">下载信息</param>
        /// <param name="cacheData">查询出来的缓存信息</param>
        /// <returns>查询出来的地址</returns>
        public string JudgeDatasLocal(DownloadModel model,out FileCacheData cacheData)
        {
            // cacheData is handed back even when the file is missing. A caller can therefore tell
            // a stale record (cacheData set, empty path) from no record (cacheData null).
            cacheData = null;
            cacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle,model.ExactMatch);
            if (cacheData != null)
            {
                // The path is resolved again through the cache manager with the same arguments,
                // and it must exist on disk to be returned.
                string localPath = _cacheMgr.GetFilePathByResourceId(model.ResourceId,model.VrLifeCategory, "", "", model.Lod, model.resStyle,model.ExactMatch);
                if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
                {
                    return localPath;
                }
            }
            return "";
        }

        /// <summary>
        /// 同步获取资源路径接口
        /// </summary>
        /// <param name="resourceId">GUID</param>
        /// <param name="lod">Lod类型</param>
        /// <param name="style">样式版本类型</param>
        /// <param name="exactMatch">是否精准查找</param>
        /// <param name="category">类别</param>
        /// <param name="platform">平台类型</param>
        /// <param name="version">版本信息</param>
        /// <returns>资源路径</returns>
        public string GetFilePathByResourceId(string resourceId, string category, string platform, string version, LODValue lodValue, ResStyle resStyle,bool exactMatch)
		{
            // Only an existing file is returned. A missing file logs a warning and gives an empty
            // string, and File.Exists is false for a null path.
            string path = _cacheMgr.GetFilePathByResourceId(resourceId, category, platform, version, lodValue, resStyle,exactMatch);
            if (File.Exists(path))
            {
                return path;
            }
            MyDebug.Log("(查找本地缓存)找不到对应的资源:::" + resourceId , LogType.Warning);
            return "";
        }

        /// <summary>
        /// 根据缩略图的数据模型查找对应的缩略图路径
        /// </summary>
        /// <param name="model">数据模型</param>
        /// <returns>对应缩略图的数据路径</returns>
        public string GetLogoPathByModel(LogoModel model)
        {
            // Same rule as for files: the path is returned only if the file exists. The warning
            // names the missing logo's ResourceID, logo type, camera position and size.
            string path = _cacheMgr.FindLogoPathByModel(model);
            if (File.Exists(path))
            {
                return path;
            }
            MyDebug.Log("(查找本地缓存)本地缺失对应的Logo资源：" + model.ResourceID + "   " + model.MultiLogoType.ToString() + "_" + model.CameraPosition.ToString() + "_" + model.SizeValue.ToString()
                                   , LogType.Warning);
            return "";
        }

        /// <summary>
        /// (删除)删除本地的资源文件
        /// </summary>
        /// <param name="model">模型信息</param>
        /// <returns>删除情况</returns>
        public bool DelFileCachePrivate(BasicModel model)
		{
			// Null models and ResourceIds that fail IsGuid are refused before the cache manager is
			// called. For valid input, the returned bool is the cache manager's own result.
			if (model == null)
			{
				MyDebug.Log("(删除资源)传入参数为空", LogType.Warning);
				return false;
			}
			if (!IsGuid(model.ResourceId))
			{
				MyDebug.Log("(删除资源)传入GUID不合法", LogType.Warning);
				return false;
			}
            return _cacheMgr.DelFileCache(model);
		}

        /// <summary>
        /// (删除)根据下载时用的下载信息Model进行删除操作
        /// </summary>
        /// <param name="model">Model数据实体</param>
        /// <returns>判断是否删除成功</returns>
        public bool DelFileCacheByModel(DownloadModel model)
        {
            // Same checks as DelFileCachePrivate, but the record is matched through the
            // DownloadModel used for the download.
            if (model == null)
            {
                MyDebug.Log("(删除资源)传入参数为空", LogType.Warning);
                return false;
            }
            if (!IsGuid(model.ResourceId))
            {
                MyDebug.Log("(删除资源)传入GUID不合法", LogType.Warning);
                return false;
            }
            return _cacheMgr.DelFileCacheByModel(model);
        }

        /// <summary>
        /// 删除本地下载的logo图片
        /// </summary>
        /// <param name="model">模型数据</param>
        /// <returns>成功与否</returns>
        public bool DelLogoRes(LogoModel model)
        {
            // An empty ResourceID and a malformed one are both refused; DelLogoCache decides the
            // outcome for valid IDs.
            if (model == null || string.IsNullOrEmpty(model.ResourceID))
            {
                MyDebug.Log("(删除Logo)传入的参数（GUID）不能为空", LogType.Warning);
                return false;
            }
            if (!IsGuid(model.ResourceID))
            {
                MyDebug.Log("(删除Logo)资源ID格式不规范", LogType.Warning);
                return false;
            }

            return _cacheMgr.DelLogoCache(model);
        }
        /// <summary>
        /// 删除通过url地址下载下来的资源
        /// </summary>
        /// <param name="url">url地址</param>
        /// <returns>成功与否</returns>
        public bool DeleFileByUrl(string url)
        {
            // A null or empty URL returns false without touching the cache.
            if (string.IsNullOrEmpty(url))
            {

                return false;
            }
            return _cacheMgr.DelFileByUrl(url);
        }

        /// <summary>
        /// 是否是GUID
        /// </summary>
        /// <param name="str">判断的字符串</param>
        /// <returns>是否符合</returns>
        public bool IsGuid(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Accepts only the bare 8-4-4-4-12 form of hexadecimal digits, in either letter case.
            // A GUID in braces or without hyphens fails, and the anchors reject any surrounding
            // text.
            Match m = Regex.Match(str, @"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return m.Success;
        }

        /// <summary>
        /// Callback shape for GetTotalBytes. The data it passes reports success, whether every size
        /// was found, and the byte total.
        /// </summary>
        public delegate void GetTotalBytesFinished(ResFileSizeData data);
        /// <summary>
        /// 判断资源及其依赖项在本地是否都存在
        /// </summary>
        /// <param name="modelInfo">模型信息</param>
        /// <param name="finished">回调函数</param>
        public void IsResExist(BasicModel modelInfo, CheckResExistFinish finished, string strCoverage)
        {
            // The root file must exist locally first; if it does not, the answer is false with no
            // server request. Otherwise every dependency found by GetLinkGuids is checked against
            // its own metadata and local file, and the answer is true only when all of them are
            // present.
            string rootPath = GetFilePathByResourceId(modelInfo.ResourceId, modelInfo.Category, modelInfo.Platform,
                                          modelInfo.Version, modelInfo.Lod, modelInfo.resStyle,modelInfo.ExactMatch);
            if (!File.Exists(rootPath))
            {
                finished(false);
                return;
            }

            // Shared with GetLinkGuids as the list of dependencies still waiting for their own
            // lookup. The recursion adds and removes entries as it proceeds.
            List<DownloadModel> listModelInfo = new List<DownloadModel>();
            DownloadModel temp = new DownloadModel(modelInfo.ResourceId, modelInfo.Lod, modelInfo.resStyle, modelInfo.Category);
            temp.ExactMatch = modelInfo.ExactMatch;
			//不仅要记录第一层判断结果，还要记录父结点的GUID值是否被记录过，假如被记录过了那么应该不继续向下递归判断了
			Dictionary<string, bool> isCheck = new Dictionary<string, bool>();
			// GetLinkGuids calls back each time a branch finishes, so this callback can run
			// several times. The work below runs when the pending list is empty, and GetListfinish
			// then holds the dependencies of the whole tree.
			GetLinkGuids(temp, delegate (List<DownloadModel> GetListfinish)
			{
				
                if (GetListfinish != null)
                {
                    if (listModelInfo.Count == 0)
                    {
						// The visited dictionary is no longer needed once the tree is complete, so
						// it is cleared here.
						isCheck.Clear();
						isCheck = null;
						//此时意味着传入的GUID不存在依赖关系
						if (GetListfinish.Count == 0)
                        {
                            finished(true);
                        }
                        else
                        {
                            bool SuccessAble = true;
                            //这个时候判断一下资源中还有没有依赖项，假如有那么应该检查依赖项
                            for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
                            {
                                // A dependency whose ResourceId fails IsGuid makes the whole
                                // answer false. The metadata held for each dependency is dropped
                                // before answering.
                                if (!IsGuid(GetListfinish[iNum].ResourceId))
                                {
                                    SuccessAble = false;
                                }
                            }
                            if (!SuccessAble)
                            {
                                for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
                                {
                                    NetResInfoMgr.Instance.DeleteNetInfo(GetListfinish[iNum].ResourceId);
                                }
                                finished(false);
                                return;
                            }
                            else
                            {
                                if (GetListfinish.Count > 0)
                                {
                                    // CheckNum counts replies and isExit holds the combined
                                    // answer. Both live in this closure and are shared by the
                                    // callbacks of all dependencies.
                                    int CheckNum = 0;
                                    bool isExit = true;
                                    for (int i = 0; i < GetListfinish.Count; i++)
                                    {
                                        DownloadModel prmodel = GetListfinish[i];
                                        _downloadMgr.GetMeta(prmodel.RequestResourceID, prmodel.Tenant_Id,prmodel.StrCoverage, delegate (VelnoTix checkDataInfo, string checkError)
                                        {
                                            CheckNum++;
                                            // A failed lookup marks the answer false but does not
                                            // skip the local-file check, which can only keep the
                                            // answer false.
                                            if (checkDataInfo == null || !string.IsNullOrEmpty(checkError))
                                            {
                                                MyDebug.Log("网络异常", LogType.Warning);
                                                isExit = false;
                                            }
                                            //增加一个判断，应对config特事特办
                                            //此时判断其config配置文件本地对于的信息是否存在
                                            if (checkDataInfo != null && checkDataInfo.Assets != null && IsCombineRes(checkDataInfo.Assets))
                                            {
                                                string localPathTemp = "";
                                                // For a combined config resource, the config file
                                                // must exist locally too, and the main file is then
                                                // looked up exactly.
                                                FileCacheData cacheConfigData = _cacheMgr.FindFileCacheByResourceId(prmodel.ResourceId, FileCategory.CONFIG_FILE.ToString(), "", "", prmodel.Lod, prmodel.resStyle, true);
                                                bool localConfigExist = IsLocalFileExists(cacheConfigData, out localPathTemp);
                                                if (!localConfigExist)
                                                {
                                                    MyDebug.Log("预下载的列表资源中本地xml资源有缺失", LogType.Warning);
                                                    isExit = false;
                                                }
                                                //此时设置资源的准确查找模式为true
                                                prmodel.ExactMatch = true;
                                            }
                                            // The dependency's own file must be on disk, looked up
                                            // by its VrLifeCategory, Lod, style and ExactMatch.
                                            string localPath = GetFilePathByResourceId(prmodel.ResourceId, prmodel.VrLifeCategory, "", "", prmodel.Lod, prmodel.resStyle,prmodel.ExactMatch);
                                            if (!File.Exists(localPath))
                                            {
                                                isExit = false;
                                            }
                                            NetResInfoMgr.Instance.DeleteNetInfo(prmodel.ResourceId);
                                            // The answer is sent when the last reply is counted.
                                            // Example: with three dependencies where the second is
                                            // missing locally, isExit becomes false on that reply,
                                            // and the third reply sends false.
                                            if (CheckNum == GetListfinish.Count)
                                            {
                                                finished(isExit);
                                                CheckNum = 0;
                                            }
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            },listModelInfo,isCheck, strCoverage);
        }

        /// <summary>
        /// 是否当前资源需要更新
        /// </summary>
        /// <param name="resModel">传入的模型</param>
        /// <param name="infoData">回调函数</param>
        public void CheckResNeedUpdate(BasicModel resModel, CheckResExistFinish infoData, string strCoverage)
        {
            // Answers whether a cached resource or any of its dependencies is out of date. The
            // answer is false for a malformed ID, a resource not in the cache, an IsLocal import,
            // and a root lookup the server cannot answer.
            if (!IsGuid(resModel.ResourceId))
            {
                MyDebug.Log("资源ID格式有误，不用更新", LogType.Warning);
                infoData(false);
                return;
            }
            FileCacheData cacheData = _cacheMgr.FindFileCacheByResourceId(resModel.ResourceId, resModel.Category, "", "", resModel.Lod, resModel.resStyle, resModel.ExactMatch);
            string fileapath = "";
            //读取是否存在本地缓存文件,不存在的话，直接返回结果
            bool isLoalExits = IsLocalFileExists(cacheData, out fileapath);
            if (!isLoalExits)
            {
                MyDebug.Log("本地无此资源，不用更新", LogType.Warning);
                infoData(false);
                return;
            }
            if (cacheData.IsLocal)
            {
                MyDebug.Log("此资源是本地导入缓存的资源,不需要检查", LogType.Warning);
                infoData(false);
                return;
            }
            _downloadMgr.GetMeta(resModel.ResourceId, resModel.Tenant_Id, resModel.StrCoverage, delegate (VelnoTix info, string error)
            {
                if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                {
                    MyDebug.Log("网络异常", LogType.Warning);
                    infoData(false);
                }
                else
                {
                    //比较这两个资源版本是否相同，不一样的话更新
                    bool needUpdate = !IsUpdateTimeEqual(cacheData.Version, info.Version);
                    // A differing root date alone decides the answer; the dependency tree is
                    // walked only when the root is current.
                    if (needUpdate)
                    {
                        infoData(needUpdate);
                        return;
                    }
                    //传入的资源是config配置文件要特别处理
                    List<DownloadModel> listModelInfo = new List<DownloadModel>();
                    DownloadModel temp = new DownloadModel(resModel.ResourceId, resModel.Lod, resModel.resStyle, resModel.Category);
                    temp.ExactMatch = resModel.ExactMatch;
                    //不仅要记录第一层判断结果，还要记录父结点的GUID值是否被记录过，假如被记录过了那么应该不继续向下递归判断了
                    Dictionary<string, bool> isCheck = new Dictionary<string, bool>();
                    // Same pending-list pattern as IsResExist: the dependency checks start when
                    // GetLinkGuids reports with no branch left pending. A root without
                    // dependencies answers false.
                    GetLinkGuids(temp, delegate (List<DownloadModel> GetListfinish)
                    {
                        if (GetListfinish != null)
                        {
                            if (listModelInfo.Count == 0)
                            {
                                isCheck.Clear();
                                isCheck = null;
                                //此时意味着传入的GUID不存在依赖关系
                                if (GetListfinish.Count == 0)
                                {
                                    infoData(false);
                                }
                                else
                                {
                                    bool SuccessAble = true;
                                    //这个时候判断一下资源中还有没有依赖项，假如有那么应该检查依赖项
                                    for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
                                    {
                                        if (!IsGuid(GetListfinish[iNum].ResourceId))
                                        {
                                            SuccessAble = false;
                                        }
                                    }
                                    if (!SuccessAble)
                                    {
                                        for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
                                        {
                                            NetResInfoMgr.Instance.DeleteNetInfo(GetListfinish[iNum].ResourceId);
                                        }
                                        infoData(false);
                                        return;
                                    }
                                    else
                                    {
                                        if (GetListfinish.Count > 0)
                                        {
                                            int CheckCount = 0;
                                            // isNeedUpdate starts false, and any dependency can
                                            // set it to true; nothing sets it back.
                                            bool isNeedUpdate = false;
                                            for (int i = 0; i < GetListfinish.Count; i++)
                                            {
                                                DownloadModel model = GetListfinish[i];
                                                _downloadMgr.GetMeta(model.RequestResourceID, model.Tenant_Id, model.StrCoverage, delegate (VelnoTix checkDataInfo, string checkError)
                                                {
                                                    // A failed metadata request counts as no update for
                                                    // that dependency.
                                                    if (checkDataInfo == null || !string.IsNullOrEmpty(checkError))
                                                    {
                                                        MyDebug.Log("网络异常", LogType.Warning);
                                                        NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                                                    }
                                                    else
                                                    {
                                                        //增加一个判断，应对config特事特办
                                                        //此时判断其预下载的config配置文件，本地是否缺失
                                                        FileCacheData childCacheData;
                                                        bool childNeedUpdate;
                                                        // For a combined config resource, the config file is
                                                        // checked first; if it is missing or its date
                                                        // differs, an update is needed. The main file is
                                                        // then looked up exactly.
                                                        if (IsCombineRes(checkDataInfo.Assets))
                                                        {
                                                            string localPathTemp = "";
                                                            //首先判断本地是否存在
                                                            FileCacheData cacheConfigData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, FileCategory.CONFIG_FILE.ToString(), "", "", model.Lod, model.resStyle, true);
                                                            bool localConfigExist = IsLocalFileExists(cacheConfigData, out localPathTemp);
                                                            if (!localConfigExist)
                                                            {
                                                                MyDebug.Log("预下载的列表资源中本地资源xml有缺失", LogType.Warning);
                                                                isNeedUpdate = true;
                                                            }
                                                            else
                                                            {
                                                                //比较这两个资源版本是否相同，不一样的话更新
                                                                childNeedUpdate = !IsUpdateTimeEqual(cacheConfigData.Version, checkDataInfo.Version);
                                                                if (childNeedUpdate)
                                                                {
                                                                    isNeedUpdate = true;
                                                                }
                                                            }
                                                            //此时设置资源配置文件预下载指定为准确查找模式
                                                            model.ExactMatch = true;
                                                        }

                                                        childCacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch);
                                                        // These assignments reuse the outer isLoalExits and
                                                        // fileapath captured from the root check. Each
                                                        // dependency overwrites them with its own result.
                                                        isLoalExits = IsLocalFileExists(childCacheData, out fileapath);
                                                        // A missing dependency file marks an update.
                                                        if (!isLoalExits)
                                                        {
                                                            MyDebug.Log("预下载的列表资源中本地资源有缺失", LogType.Warning);
                                                            isNeedUpdate = true;
                                                        }
                                                        else
                                                        {
                                                            //比较这两个资源版本是否相同，不一样的话更新
                                                            childNeedUpdate = !IsUpdateTimeEqual(childCacheData.Version, checkDataInfo.Version);
                                                            if (childNeedUpdate)
                                                            {
                                                                isNeedUpdate = true;
                                                            }
                                                            NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                                                        }
                                                    }
                                                    // Every dependency is counted. The aggregated answer
                                                    // is sent once, when all of them have been compared.
                                                    CheckCount++;
                                                    if (CheckCount == GetListfinish.Count)
                                                    {
                                                        infoData(isNeedUpdate);
                                                    }
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }, listModelInfo,isCheck, strCoverage);
                }
            });
        }

        /// <summary>
        /// 预下载此url对应的资源，可以通过资源进度看到此资源最终的生成结果
        /// </summary>
        /// <param name="taskID">父级表id</param>
        /// <param name="model">需要预下载对应的模型数据</param>
        /// <param name="finished">预下载结果回调</param>
        /// <param name="progressAction">进度条回调</param>
        /// <returns>返回任务队列的GUID</returns>
        public string PreDownLoad(string taskID, DownloadModel model, GetListFilesFinished finished, Action<ProgressData> progressAction)
        {
            // Invalid input ends at once with finished(false) and a zero progress report, and an
            // empty string is returned instead of the task ID.
            if (model == null || string.IsNullOrEmpty(model.ResourceId) || !IsGuid(model.ResourceId))
            {
                MyDebug.Log("资源ID格式有误", LogType.Warning);
                if (finished != null)
                {
                    finished(false);
                }
                if (progressAction != null)
                {
                    ProgressData callBack = new ProgressData();
                    callBack.downloadedBytes = 0;
                    callBack.totalDownloadedBytes = 0;
                    callBack.progress = 0;
                    progressAction(callBack);
                }
                return "";
            }

            //需要一个变量记录说当前模型的真正资源值，只读取冲当前模型对应的真实资源，中间的依赖项不做记录（先下载父级，同时记录父级的信息，
            //然后根据下载的Assets结果相应的返回依赖项
            List<ResDownloadTask> ListResTasks = new List<ResDownloadTask>();
            // The root model becomes the task's first ResDownloadTask, typed FILE. The task is
            // added to DownloadQueueMgr before any network work, so the queue knows of it while
            // dependencies are resolved.
            ResDownloadTask tempTask = new ResDownloadTask(model.Id);
            tempTask.ResParamenterGet.resType = ResType.FILE;
            tempTask.ResParamenterGet.fileModel = model;
            ListResTasks.Add(tempTask);
            //将当前的第一项插入下载队列的列表中
            TaskItem taskItem = new TaskItem(taskID);
            taskItem.ResTasks = ListResTasks;
            // Progress for this task is routed to progressAction through PreProgressAction, under
            // the interface type PreDownLoad.
            taskItem.GetProgress.InterfaceTypeGet = InterFaceType.PreDownLoad;
            taskItem.GetProgress.PreProgressAction = progressAction;
            DownloadQueueMgr.Instance.AddDownLoadTask(taskID, taskItem);

			//读取传入的模型是否存在依赖，有依赖则先进行预下载依赖信息
			List<DownloadModel> listModel = new List<DownloadModel>();
			//记录已经执行过的info.deppendens所连接，避免重复查找
			Dictionary<string, bool> isCheck = new Dictionary<string, bool>();
			// Dependencies are resolved first, and the callback acts once the pending list is
			// empty, as in IsResExist.
			GetLinkGuids(model, delegate (List<DownloadModel> GetListfinish)
			{
			
				if (GetListfinish != null)
				{
					if (listModel.Count == 0)
					{
						isCheck.Clear();
						isCheck = null;
						//正确判断资源的大小
						bool SuccessAble = true;
						for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
						{
							if (!IsGuid(GetListfinish[iNum].ResourceId))
							{
								SuccessAble = false;
							}
						}
						// Any malformed dependency GUID fails the pre-download and drops the held
						// metadata for all dependencies.
						if (!SuccessAble)
						{
							for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
							{
								NetResInfoMgr.Instance.DeleteNetInfo(GetListfinish[iNum].ResourceId);
							}
							if (finished != null)
							{
								finished(false);
							}
							if (progressAction != null)
							{
								ProgressData callBack = new ProgressData();
								progressAction(callBack);
							}
						}
						else
						{
						//防止重新叠加出现重叠，先把当前和GetListfinish中重叠的部分再进行剔除掉，之后重新组合，放在一起
						for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
						{
							// Dependencies equal to the root are dropped so the root is not
							// downloaded twice. Equal means the same ResourceId, Lod and style,
							// plus the same category when the root uses ExactMatch.
							DownloadModel tempModel = GetListfinish[iNum];
                            if (!model.ExactMatch)
                            {
                                if (tempModel.ResourceId == model.ResourceId && tempModel.Lod == model.Lod
                               && tempModel.resStyle == model.resStyle)
                                {
                                    GetListfinish.Remove(tempModel);
                                }
                            }
                            else
                            {
                                if (tempModel.ResourceId == model.ResourceId && tempModel.Lod == model.Lod
                               && tempModel.resStyle == model.resStyle && tempModel.VrLifeCategory == model.VrLifeCategory)
                                {
                                    GetListfinish.Remove(tempModel);
                                }
                            }
                        }

                        //处理予加载做好GUID标记，当全部操作完毕之后再将其放置到队列任务中
                        List<DownloadModel> PreDownLoadModel = new List<DownloadModel>();
						for (int a = 0; a < GetListfinish.Count; a++)
						{
							PreDownLoadModel.Add(GetListfinish[a]);
						}
						// The root is appended last, and sizes are fetched in strict mode. Any
						// model without metadata or without a matching asset fails the whole
						// pre-download before anything is downloaded.
						PreDownLoadModel.Add(model);
						GetTotalBytes(PreDownLoadModel, delegate (ResFileSizeData result)
						{
                            if (result == null || !result.isSuccess)
                            {
								if (finished != null)
								{
									//这个时候应该要删除cs保存的数据缓存
									for (int iNum = 0; iNum < GetListfinish.Count; iNum++)
									{
										NetResInfoMgr.Instance.DeleteNetInfo(GetListfinish[iNum].ResourceId);
									}
									MyDebug.Log("获取下载总字节数出现错误", LogType.Warning);
									finished(false);
								}
								if (progressAction != null)
								{
									ProgressData callBack = new ProgressData();
									progressAction(callBack);
								}
							}
                            else
                            {
                                // The combined byte total of the root and its dependencies becomes
                                // the task's total.
                                DownloadQueueMgr.Instance.UpdateBatchProgressBytes(taskID, result.bytes);


                                //第二步，预下载目标资源，当得到任务队列返回时，此时将依赖项载入无人任务队列，这样的话无人任务队列可做判断
                                //假如存在依赖项那么以本身的结果为准
                                GetAssetFile(taskID, model.Id, model, delegate (DownloadData infoData)
                                {
                                    // The root is downloaded first with PreDownLoadOne; if it
                                    // fails, finished gets false and the dependencies are not
                                    // started. For the interruption message 下载任务中断, the empty
                                    // progress report is left out.
                                    if (!string.IsNullOrEmpty(infoData.Error))
                                    {
                                        MyDebug.Log("传入的GUID（本身下载）就出现错误：" + infoData.Error, LogType.Warning);
                                        if (finished != null)
                                        {
                                            finished(false);
                                        }
                                        if (infoData.Error.CompareTo("下载任务中断") !=0)
                                        {
                                            if (progressAction != null)
                                            {
                                                ProgressData callBack = new ProgressData();
                                                progressAction(callBack);
                                            }
                                        }
                                        
                                        //这个时候存在一种情况，真正的根GUID下载出现错误，这个时候应该结束，不管其依赖项如何
                                        return;
                                    }
                                    //把依赖项中查询出来到服务器上查询存在的项放到任务队列中
                                    if (GetListfinish.Count == 0)
                                    {
                                        // With no dependencies, the root alone decides success.
                                        // The final progress, with downloaded and total bytes
                                        // equal to the computed total and progress 1, is sent only
                                        // when finished is set.
                                        if (finished != null)
                                        {
                                            //表示任务下载成功
                                            finished(true);
                                            //预下载成功的情况下
                                            if (progressAction != null)
                                            {
                                                ProgressData callBack = new ProgressData();
                                                callBack.downloadedBytes = result.bytes;
                                                callBack.totalDownloadedBytes = result.bytes;
                                                callBack.progress = 1;
                                                progressAction(callBack);
                                            }
                                        }
                                    }
                                    else//此时预下载模型依赖项
                                    {
                                        bool SuccessDownLoad = true;      //记录是否下载成功

                                        //此时把每个子模型都插入到ResTasks中，插入到任务队列中，进度条也依据这个进行

                                        for (int B_Num = 0; B_Num < GetListfinish.Count; B_Num++)
                                        {
                                            //给子级模型提供GUID的表id
                                            string submodelid = Guid.NewGuid().ToString();
                                            // Each dependency gets a new GUID as its Id and is
                                            // added as a PreFile task, and then the task is
                                            // updated in the queue. These PreFile entries are what
                                            // TaskDownLoadContinue later resumes.
                                            GetListfinish[B_Num].Id = submodelid;
                                            ResDownloadTask submodelTask = new ResDownloadTask(submodelid);
                                            submodelTask.ResParamenterGet.resType = ResType.PreFile;
                                            submodelTask.ResParamenterGet.fileModel = GetListfinish[B_Num];
                                            ListResTasks.Add(submodelTask);
                                        }
                                        //将当前的第一项插入下载队列的列表中
                                        taskItem.ResTasks = ListResTasks;
                                        //下载线程应该加载当前的任务队列信息
                                        DownloadQueueMgr.Instance.UpdateDownloadTasks(taskID, taskItem);
                                        // Dependencies are fetched with GetAssetFiles in
                                        // pre-download mode, and the root's bPreDownUseReturnRes
                                        // is passed as the forced-refresh flag.
                                        GetAssetFiles(taskID, GetListfinish, delegate (List<DownloadData> listInfos)
                                        {
                                            if (listInfos.Count > 0)
                                            {
                                                for (int iNum = 0; iNum < listInfos.Count; iNum++)
                                                {
                                                    if (!string.IsNullOrEmpty(listInfos[iNum].Error))
                                                    {
                                                        //有一个依赖项出现下载错误，那么算最终的下载失败
                                                        MyDebug.Log("预下载依赖的GUID：" + listInfos[iNum].ResourceId + "。下载中错误的信息为：" + listInfos[iNum].Error, LogType.Warning);
                                                        SuccessDownLoad = false;
                                                    }
                                                }
                                            }
                                            
                                            // One dependency with an error fails the whole
                                            // pre-download. On success, progress is set to 1 by
                                            // hand, and the batch and pre-download progress
                                            // callbacks are called before finished.
                                            if (SuccessDownLoad)
                                            {
                                                //手工设置一下进度条结果为1
                                                taskItem.GetProgress.DataBytes.downloadedBytes = result.bytes;
                                                taskItem.GetProgress.DataBytes.progress = 1;
                                                if (taskItem.GetProgress.BatchDownLoadProgress != null)
                                                {
                                                    taskItem.GetProgress.BatchDownLoadProgress(1);
                                                }
                                                if (taskItem.GetProgress.PreProgressAction != null)
                                                {
                                                    taskItem.GetProgress.PreProgressAction(taskItem.GetProgress.DataBytes);
                                                }
                                            }
                                            // finished is called directly on this path and in the
                                            // parse-error branch below, so it must be given.
                                            finished(SuccessDownLoad);//返回下载结果
                                        }, model.bPreDownUseReturnRes,true,false);
                                    }

                                }, model.bPreDownUseReturnRes, InterFaceType.PreDownLoadOne);
                            }
                        },true);
						}

					}

				}
				else
				{
					MyDebug.Log("解析依赖出错（可能原因:资源依赖的信息格式不对！）", LogType.Warning);
					finished(false);
					if (progressAction != null)
					{
						ProgressData callBack = new ProgressData();
						progressAction(callBack);
					}
				}

			}, listModel, isCheck, model.StrCoverage);
            // The task ID is returned as soon as the dependency lookup has started; the outcome
            // arrives later through finished.
            return taskID;
        }

        /// <summary>
        /// 删除预下载的资源包
        /// </summary>
        /// <param name="modelInfo">模型信息</param>
        /// <param name="finished">回调函数</param>
        public void DelPreDownloadCache(BasicModel modelInfo, Action<bool> finished, string strCoverage)
        {
            // Deletes the cached root at once, then uses GetLinkGuids to delete each dependency's
            // cached file, plus its config file for combined resources.
            if (modelInfo == null || !IsGuid(modelInfo.ResourceId))
            {
                MyDebug.Log("传入参数不合法", LogType.Warning);
                if (finished != null)
                {
                    finished(false);
                }
                return;
            }
            // The root's delete result is reported only when there are no dependencies. With
            // dependencies, the final answer is true once every dependency has been handled,
            // whatever the individual deletes returned.
            bool isSuccess = DelFileCachePrivate(modelInfo);

            
            List<DownloadModel> listModelInfo = new List<DownloadModel>();
            DownloadModel temp = new DownloadModel(modelInfo.ResourceId, modelInfo.Lod, modelInfo.resStyle, modelInfo.Category);
            temp.ExactMatch = modelInfo.ExactMatch;
            //不仅要记录第一层判断结果，还要记录父结点的GUID值是否被记录过，假如被记录过了那么应该不继续向下递归判断了
            Dictionary<string, bool> isCheck = new Dictionary<string, bool>();
            GetLinkGuids(temp, delegate (List<DownloadModel> callBack)
            {

                if (callBack != null)
                {
                    if (listModelInfo.Count == 0)
                    {
                        isCheck.Clear();
                        isCheck = null;
                        //此时意味着传入的GUID不存在依赖关系
                        if (callBack.Count == 0)
                        {
                            finished(isSuccess);
                        }
                        else
                        {
                            //这个时候判断一下资源中还有没有依赖项，假如有那么应该删除依赖项
                            if (callBack.Count > 0)
                            {
                                int CheckNum = 0;
                                for (int i = 0; i < callBack.Count; i++)
                                {
                                    DownloadModel prmodel = callBack[i];
                                    // Each dependency's metadata is fetched to learn whether it is
                                    // a combined config resource. A failed lookup is logged, and
                                    // the dependency's main file is deleted anyway.
                                    _downloadMgr.GetMeta(prmodel.RequestResourceID, prmodel.Tenant_Id, prmodel.StrCoverage, delegate (VelnoTix checkDataInfo, string checkError)
                                    {
                                        CheckNum++;
                                        if (checkDataInfo == null || !string.IsNullOrEmpty(checkError))
                                        {
                                            MyDebug.Log("网络异常", LogType.Warning);
                                        }

                                        if (checkDataInfo != null && checkDataInfo.Assets != null && IsCombineRes(checkDataInfo.Assets))
                                        {
                                            // The config file is deleted through a BasicModel with
                                            // category CONFIG_FILE and exact matching, and the
                                            // main file is then matched exactly too.
                                            BasicModel tempModelInfo = new BasicModel(prmodel.ResourceId, prmodel.Lod, prmodel.resStyle, FileCategory.CONFIG_FILE, true);
                                            //首先进行config文件的删除操作
                                            DelFileCachePrivate(tempModelInfo);
                                            //此时设置资源的准确查找模式
                                            prmodel.ExactMatch = true;
                                        }
                                        BasicModel tempModelInfo1 = new BasicModel(prmodel.ResourceId, prmodel.Lod, prmodel.resStyle, prmodel.VrLifeCategory);
                                        tempModelInfo1.ExactMatch = prmodel.ExactMatch;
                                        DelFileCachePrivate(tempModelInfo1);
                                        NetResInfoMgr.Instance.DeleteNetInfo(prmodel.ResourceId);
                                        // CheckNum counts replies, so finished fires with true
                                        // after the last dependency. finished is called directly
                                        // in both answers, so it must not be null.
                                        if (CheckNum == callBack.Count)
                                        {
                                            finished(true);
                                            CheckNum = 0;
                                        }
                                    });
                                }
                            }
                        }
                    }

                }
            }, listModelInfo,isCheck, strCoverage);
        }



        /// <summary>
        /// 获取此多个资源下载的总量大小
        /// </summary>
        /// <param name="listModels">表示资源模型列表</param>
        /// <param name="callBack">回调临时保存以总字节的形式进行，最后转换</param>
        public void GetFilesTotalSize(List<DownloadModel> listModels, GetFileBytesFinished callBack)
        {
            // One GetMeta is sent per model, and the replies are collected in listSizes; when the
            // last reply arrives, the summed size and the per-model entries go to callBack.
            // Example: sizes 100 and 250 plus one failed lookup give a total of 350, three entries
            // and the batch error text. With an empty list, no request is made and callBack is not
            // called.
            double totalBytes = 0;
            List<SingleModelSize> listSizes = new List<SingleModelSize>();
            bool isSuccess = true;

            for (int iNum = 0; iNum < listModels.Count; iNum++)
            {
                var model = listModels[iNum];

                _downloadMgr.GetMeta(model.RequestResourceID, model.Tenant_Id, model.StrCoverage, delegate (VelnoTix info, string error)
                {
                    if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                    {
                        MyDebug.Log("网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题::" + model.ResourceId, LogType.Error);
                        string error1 = "网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题";
                        SingleModelSize temp = new SingleModelSize(model.ResourceId, 0, error1);
                        listSizes.Add(temp);
                        // A failed item still adds a zero-size entry, so the count check
                        // below can be reached.
                        isSuccess = false;
                    }
                    else
                    {
                        QUANONEXAsset storge = null;
                        string linkUrl = "";
                        // The asset is chosen by category, Lod, style and ExactMatch. When none
                        // matches, the model gets a zero-size entry with its own error, and the
                        // batch is marked failed.
                        UtilityMethod.GetAssetStorage(info, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch, out linkUrl, out storge);
                        if (storge == null)
                        {
                            isSuccess = false;
                            string error1 = "传入的参数找不到对应的下载链接";
                            SingleModelSize temp = new SingleModelSize(model.ResourceId, 0, error1);
                            listSizes.Add(temp);
                        }
                        else
                        {
                            string error1 = "";
                            SingleModelSize temp = new SingleModelSize(model.ResourceId, storge.Size, error1);
                            listSizes.Add(temp);
                            totalBytes += storge.Size;
                        }
                    }
                    // Completion is decided by counting entries. This works because each reply,
                    // successful or not, adds exactly one entry.
                    if (listModels.Count == listSizes.Count)
                    {
                        string error1 = "";
                        if (!isSuccess)
                        {
                            error1 = "此批次请求总字节数有问题，具体请查看每个资源情况";
                        }
                        FilesByteSize sizes = new FilesByteSize(totalBytes, error1, listSizes);
                        if (callBack != null)
                        {
                            callBack(sizes);
                        }
                    }
                });
            }

        }
		
		/// <summary>
		/// Resumes a stored task by running each ResDownloadTask again according to its type: FILE
		/// and PreFile through ContinueGetAssetFile, LOGO through ContinueGetLogoFile, and URL
		/// through GetFileByUrl. All results collect in one ContinueDatas. When their count reaches
		/// the number of tasks, the task state is set to Success or Failded in DownloadQueueMgr,
		/// and finished receives all results.
		/// </summary>
		public void TaskDownLoadContinue(TaskItem taskItem, GetDataFinished finished,Action<ProgressData> callbask)
		{
			List<ResDownloadTask> listTasks = taskItem.ResTasks;
			//注意到启动的情况
			if (listTasks.Count == 0)
			{

				// A task with no entries reports its stored progress and the start-state error.
				// The code below then still runs, with nothing to loop over.
				ProgressData progressData = new ProgressData();
				progressData.progress = taskItem.GetProgress.DataBytes.progress;
				if (callbask != null)
				{
					callbask(progressData);
				}
				ContinueDatas emptyData = new ContinueDatas();
                emptyData.Error = "此时为启动状态";
				//此时即为启动状态，此时不能进行结果汇总，应该返回默认的进度条为上次保持的下载进度
				if (finished != null)
				{
					finished(emptyData);
				}
			}
				//处理原来的回调信息，此时应该和传入的callback进度条回调函数建立相应的映射关系
				taskItem.GetProgress.PreProgressAction = callbask;
				// Only PreProgressAction is kept, pointed at the new callback; the single and
				// batch progress callbacks are cleared.
				taskItem.GetProgress.SingledownLoadProgress = null;
				taskItem.GetProgress.BatchDownLoadProgress = null;
				//存储资源返回的结果，方便最后同一生成（其中的错误信息也答应在其中）
				ContinueDatas datasCallback = new ContinueDatas();
                // Error stays empty unless some result has an ErrorMsg, in which case it is set
                // once the last result is in.
                datasCallback.Error = "";//赋值为空
                int successCount = 0;
				for (int i = 0; i < listTasks.Count; i++)
				{
					switch (listTasks[i].ResParamenterGet.resType)
					{
						case ResType.PreFile:
							{
								//预下载资源目前执行的策略是只针对单个
								ContinueGetAssetFile(taskItem.TaskID, listTasks[i].ResParamenterGet.fileModel, ResType.PreFile,delegate (DataInfo data)
								{
									if (data != null)
									{
										datasCallback.DataInfos.Add(data);
									}
									// PreFile results do not move count-based progress; they only
									// count towards completion.
									if (datasCallback.DataInfos.Count == listTasks.Count)
									{
										//判断这个之间是否有错误，如果有错误继续下载整个任务下载失败，否则任务下载成功
										bool isSuccess = true;
										// The first result with an ErrorMsg marks the whole task
										// as failed; results are examined in arrival order.
										for (int iNum = 0; iNum < listTasks.Count; iNum++)
										{
											if (!string.IsNullOrEmpty(datasCallback.DataInfos[iNum].ErrorMsg))
											{
												datasCallback.Error = "继续下载结果有错误";
												isSuccess = false;
												break;
											}
										}
										//做下载队列状态的更新
										if (isSuccess)
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Success, true,taskItem);
										}
										else
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Failded, false,taskItem);
										}
										if (finished != null)
										{
											finished(datasCallback);
										}
									}
								});
							}
							break;
						case ResType.FILE:
							{
								ContinueGetAssetFile(taskItem.TaskID, listTasks[i].ResParamenterGet.fileModel,ResType.FILE, delegate (DataInfo data)
								{
									if (data != null)
									{
										datasCallback.DataInfos.Add(data);
									}
									if (string.IsNullOrEmpty(data.ErrorMsg))
									{
										successCount++;
									}
									//此时的情况为批量下载，批量下载时不受总任务字节的影响，由总任务响应插入
									if (taskItem.GetProgress.InterfaceTypeGet.CompareTo(InterFaceType.BatchDownLoad) == 0
										&& taskItem.GetProgress.DataBytes.totalDownloadedBytes == 0)
									{
										// Batch-download tasks without a byte total advance
										// progress by the number of error-free results out of the
										// task count.
										DownloadQueueMgr.Instance.UpdateBatchProgressBySpecial(taskItem.TaskID, successCount, listTasks.Count,taskItem);
									}
									if (datasCallback.DataInfos.Count == listTasks.Count)
									{
										//判断这个之间是否有错误，如果有错误继续下载整个任务下载失败，否则任务下载成功
										bool isSuccess = true;
										for (int iNum = 0; iNum < listTasks.Count; iNum++)
										{
											if (!string.IsNullOrEmpty(datasCallback.DataInfos[iNum].ErrorMsg))
											{
												datasCallback.Error = "继续下载结果有错误";
												isSuccess = false;
												break;
											}
										}
										//做下载队列状态的更新
										if (isSuccess)
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Success, true,taskItem);
										}
										else
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Failded, false,taskItem);
										}
										if (finished != null)
										{
											finished(datasCallback);
										}
									}
								});
							}
							break;
						case ResType.LOGO:
							{
								//注意logo类型由于从底层开始进行判断，导致第一层判断信息不会存入资源队列的使用中
								//此时的解决方案为使用自身GUID创建一个DownloadLogoData数据进行传入，其中的中间层不再进行加入队列操作
                                //此时校正其中的id值，因为earch继续下载的过程中进行了调用
                                DownLoadLogoData logoInfo = new DownLoadLogoData(listTasks[i].ResParamenterGet.logoModel,taskItem.TaskID);
                                // The logo request takes the stored entry's ID as its Id, so its
                                // result can be matched back to that entry.
                                logoInfo.Id = listTasks[i].ID;
								ContinueGetLogoFile(logoInfo,delegate (DataInfo data)
								{
									if (data != null)
									{
										datasCallback.DataInfos.Add(data);
									}
									if (string.IsNullOrEmpty(data.ErrorMsg))
									{
										successCount++;
									}
									//此时的情况为批量下载，批量下载时不受总任务字节的影响，由总任务响应插入
									if (taskItem.GetProgress.InterfaceTypeGet.CompareTo(InterFaceType.BatchDownLoad) == 0
										&& taskItem.GetProgress.DataBytes.totalDownloadedBytes == 0)
									{
										DownloadQueueMgr.Instance.UpdateBatchProgressBySpecial(taskItem.TaskID, successCount, listTasks.Count,taskItem);
									}
									if (datasCallback.DataInfos.Count == listTasks.Count)
									{
										//判断这个之间是否有错误，如果有错误继续下载整个任务下载失败，否则任务下载成功
										bool isSuccess = true;
										for (int iNum = 0; iNum < listTasks.Count; iNum++)
										{
											if (!string.IsNullOrEmpty(datasCallback.DataInfos[iNum].ErrorMsg))
											{
												datasCallback.Error = "继续下载结果有错误";
												isSuccess = false;
												break;
											}
										}
										//做下载队列状态的更新
										if (isSuccess)
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Success, true,taskItem);
										}
										else
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Failded, false, taskItem);
										}
										if (finished != null)
										{
											finished(datasCallback);
										}
									}
								});
							}
							break;
						case ResType.URL:
							{
								//URL方式的情况，direct直接关闭，不然其会重写进度条，由上面的回调方法接管
								GetFileByUrl(taskItem.TaskID, listTasks[i].ID, listTasks[i].ResParamenterGet.Url, delegate (DownloadData data)
								{
									// URL entries are always downloaded again, because
									// isAlwaysDown is passed as true. Their DownloadData becomes a
									// DataInfo of resource id, local path and error.
									if (data != null)
									{
										DataInfo tempInfo = new DataInfo(data.ResourceId, data.LocalPath, data.Error);
										datasCallback.DataInfos.Add(tempInfo);
									}
									if (datasCallback.DataInfos.Count == listTasks.Count)
									{
										//判断这个之间是否有错误，如果有错误继续下载整个任务下载失败，否则任务下载成功
										bool isSuccess = true;
										for (int iNum = 0; iNum < listTasks.Count; iNum++)
										{
											if (!string.IsNullOrEmpty(datasCallback.DataInfos[iNum].ErrorMsg))
											{
												datasCallback.Error = "继续下载结果有错误";
												isSuccess = false;
												break;
											}
										}
										//做下载队列状态的更新
										if (isSuccess)
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Success, true,taskItem);
										}
										else
										{
											DownloadQueueMgr.Instance.ChangeTaskState(taskItem.TaskID, ResDownloadStatus.Failded, false,taskItem);
										}
										if (finished != null)
										{
											finished(datasCallback);
										}
									}
								}, true, true, ResStyle.NONE);
							}
							break;
					}
				}
		}

		/// <summary>
		/// Resume counterpart of GetAssetFile that always asks the server and reports a DataInfo. A
		/// cached file that exists is returned without a version comparison; only a missing record
		/// or file leads to a download.
		/// </summary>
		private void ContinueGetAssetFile(string taskID, DownloadModel model, ResType resType, GetInfoFinish finish)
		{
			// One DataInfo is filled in by whichever branch ends the request.
			DataInfo callbackData = new DataInfo();
			string paramError = "";
			if (model == null || string.IsNullOrEmpty(model.ResourceId))
			{
				paramError = "资源GUID为空";
				MyDebug.Log(paramError, LogType.Warning);
			}
			else
			{
				if (!IsGuid(model.ResourceId))
				{
					paramError = "传入的GUID不符合规范";
					MyDebug.Log(paramError, LogType.Warning);
				}
			}
			if (!string.IsNullOrEmpty(paramError))
			{
				callbackData.ResourceID = "";
				callbackData.LocalPath = "";
				callbackData.ErrorMsg = paramError;
				callbackData.ErrorCode = ResFactoryErrorCode.ParameterError;
				callbackData.Id = "";
				if (finish != null)
				{
					finish(callbackData);
				}
				return;
			}

            FileCacheData cacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch);
			string fileapath = "";
			//用来匹配假如出现本地强制刷新的情况这只取消本地操作，用来更新下一层界面
			bool isLoalExits = IsLocalFileExists(cacheData, out fileapath);
			_downloadMgr.GetMeta(model.RequestResourceID, model.Tenant_Id, model.StrCoverage, delegate (VelnoTix info, string error)
			{
				// A failed lookup is reported as NetError even when a local copy exists.
				if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
				{
					NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
					callbackData.ResourceID = model.ResourceId;
					callbackData.LocalPath = "";
					callbackData.ErrorMsg = "网络异常";
					callbackData.ErrorCode = ResFactoryErrorCode.NetError;
					callbackData.Id = model.Id;
					if (finish != null)
					{
						finish(callbackData);
					}
					return;
				}
				//网络版本和本地一致
				if (isLoalExits && cacheData != null)
				{
					// The interface type handed to UpdatePreDownData is PreDownLoad for PreFile
					// entries and SingleDownLoad otherwise.
					InterFaceType interfaceType = InterFaceType.SingleDownLoad;//主要用于预下载中使用
					if (resType.CompareTo(ResType.PreFile) == 0)
					{
						interfaceType = InterFaceType.PreDownLoad;
						bool isCombineRes = IsCombineRes(info.Assets);
						if (isCombineRes)
						{
							string oldCateGory = model.VrLifeCategory;
							string localPath = "";
							FileCacheData cacheConfigData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, FileCategory.CONFIG_FILE.ToString(), "", "", model.Lod, model.resStyle, true);
							bool localConfigExist = IsLocalFileExists(cacheConfigData, out localPath);
							// Unlike GetAssetFile, the config file is fetched here only when its
							// record or file is missing; its date is not compared.
							if (cacheConfigData == null || !localConfigExist)
							{
								string downDir = _cacheMgr.GetCacheDir(CachePath.File);
                                string Id = Guid.NewGuid().ToString();
								//此时下载
								model.VrLifeCategory = "CONFIG_FILE";
								_downloadMgr.DownloadAssetByGuid(taskID, Id, model, downDir, delegate (DownloadData data)
								{
									if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
									{
										_cacheMgr.SaveFileCache(Id, model.ResourceId, "cache/file/" + GetFileName(data.LocalPath), model.Lod, model.resStyle, data.VrLifeCategory, "", data.Version, "", false);
									}
								});
							}              
							model.VrLifeCategory = oldCateGory;
							model.ExactMatch = true;
                            // After the exact re-lookup the main file may no longer be found. In
                            // that case control falls through to the download below.
                            cacheData = _cacheMgr.FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle, true);
                            isLoalExits = IsLocalFileExists(cacheData, out fileapath);
						}
					}
					if (cacheData != null && isLoalExits)
					{
						//向下载队列中插入此资源的预下载必要信息
						UpdatePreDownData(taskID, model, interfaceType, info.Assets, info);

						
						// The queue has just been told the asset size. The metadata entry is now
						// dropped, and the cached path is returned as the result.
						NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
						callbackData.ResourceID = model.ResourceId;
						callbackData.LocalPath = fileapath;
						callbackData.ErrorMsg = "";
						callbackData.Id = model.Id;
						if (finish != null)
						{
							finish(callbackData);
						}
						return;
					}
				}
				//假如不是config文件，允许到这里的情况为本地缓存不存在或者本地文件不存在
				string downDir1 = _cacheMgr.GetCacheDir(CachePath.File);
				// The download records its file under the model's Id. On failure, ErrorCode
				// becomes DownLoadError, and the result carries data's path, error and Id.
				_downloadMgr.DownloadAssetByGuid(taskID, model.Id, model, downDir1, delegate (DownloadData data)
				{
					NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
					if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
					{

						_cacheMgr.SaveFileCache(model.Id, model.ResourceId, "cache/file/" + GetFileName(data.LocalPath), model.Lod, model.resStyle,
												data.VrLifeCategory, "", data.Version, "", false);
					}
					else
					{
						//修正下载下来的ErrorcCode 
						callbackData.ErrorCode = ResFactoryErrorCode.DownLoadError;
					}
					callbackData.ResourceID = model.ResourceId;
					callbackData.LocalPath = data.LocalPath;
					callbackData.ErrorMsg = data.Error;
					callbackData.Id = data.Id;
					if (finish != null)
					{
						finish(callbackData);
					}
				});
			});
		}

        /// <summary>
        /// Resume counterpart for logos: a cached logo file is returned without any server request.
        /// Otherwise metadata is fetched and the logo downloaded, with the same cache/logo/
        /// recording as GetLogoFile.
        /// </summary>
        private void ContinueGetLogoFile(DownLoadLogoData logoInfo, GetInfoFinish finish)
        {
            DataInfo callback = new DataInfo();
            string paramError = "";
            // The check reads logoInfo.logoModel.ResourceID right after the null test on logoInfo,
            // so logoModel must be set.
            if (logoInfo == null || string.IsNullOrEmpty(logoInfo.logoModel.ResourceID))
            {
                paramError = "资源GUID为空";
                MyDebug.Log(paramError, LogType.Warning);
            }
            else
            {
                if (!IsGuid(logoInfo.logoModel.ResourceID))
                {
                    paramError = "传入的GUID不符合规范";
                    MyDebug.Log(paramError, LogType.Warning);
                }
            }
            if (!string.IsNullOrEmpty(paramError))
            {
                callback.Id = "";
                callback.ResourceID = "";
                callback.LocalPath = "";
                callback.ErrorMsg = paramError;
                callback.ErrorCode = ResFactoryErrorCode.ParameterError;
                if (finish != null)
                {
                    finish(callback);
                }
                return;
            }
            string localPath = "";
            LogoCacheData logoCache = _cacheMgr.FindLogoCacheByModel(logoInfo.logoModel);
            // Local existence needs a cache record with a LogoPath and the resolved file on disk.
            bool isLoalExits = LocalLogoExists(logoCache, out localPath);
            
            if (isLoalExits)
            {
                callback.ErrorMsg = "";
                callback.LocalPath = localPath;
                callback.ResourceID = logoInfo.logoModel.ResourceID;
                callback.Id = logoInfo.Id;
                if (finish != null)
                {
                    finish(callback);
                }
            }
            else
            {
                _downloadMgr.GetMeta(logoInfo.logoModel.ResourceID, logoInfo.logoModel.Tenant_Id, logoInfo.logoModel.StrCoverage, delegate (VelnoTix info, string error)
                   {

                       if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                       {
                           NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);

                           callback.ErrorMsg = "网络异常";
                           callback.LocalPath = "";
                           callback.ResourceID = logoInfo.logoModel.ResourceID;
                           callback.ErrorCode = ResFactoryErrorCode.NetError;
                           callback.Id = logoInfo.Id;
                           if (finish != null)
                           {
                               finish(callback);
                           }
                           return;
                       }

                        //此时需要下载
                        string downDir = _cacheMgr.GetCacheDir(CachePath.LoGo);
                        // A failed download sets DownLoadError. The result's ResourceID comes from
                        // data rather than from logoInfo.
                        _downloadMgr.DownloadLogoByGuid(logoInfo, downDir, delegate (DownloadData data)
                        {
                            NetResInfoMgr.Instance.DeleteNetInfo(logoInfo.logoModel.ResourceID);
                            if (data != null && string.IsNullOrEmpty(data.Error) && !string.IsNullOrEmpty(data.LocalPath))
                            {
                                //保存缓存信息
                                try
                                {
                                    _cacheMgr.SaveLogoCache(data.Id, data.Version, "cache/logo/" + GetFileName(data.LocalPath),
                                                            logoInfo.logoModel);
                                }
                                catch (Exception ex)
                                {
                                    MyDebug.Log("GetLogoFile Exception:" + ex, LogType.Warning);
                                }
                            }
                            else
                            {
                                //修正下载下来的ErrorcCode 
                                callback.ErrorCode = ResFactoryErrorCode.DownLoadError;
                            }
                            callback.ErrorMsg = data.Error;
                            callback.LocalPath = data.LocalPath;
                            callback.ResourceID = data.ResourceId;
                            callback.Id = data.Id;

                           if (finish != null)
                           {
                               finish(callback);
                           }
                           return;
                       });
                   });
            }
        }

        /// <summary>
        /// 更换缓存文件夹路径
        /// </summary>
        /// <param name="dataPath">更换的路径</param>
        /// <param name="dbName">名字</param>
        /// <returns>更换成功与否</returns>
        public bool ChangeCachePath(string dataPath, string dbName)
        {
            // A new FileCacheMgr replaces the old one only if one existed, so Init must have run.
            // The return value is SetInit's result for the new path and table name.
            if (_cacheMgr != null)
            {
                _cacheMgr = null;
                _cacheMgr = new FileCacheMgr();
            }
            return _cacheMgr.SetInit(dataPath, dbName);
        }


        /// <summary>
        /// 获取路径信息
        /// </summary>
        /// <param name="type">路径类型</param>
        /// <returns>路径</returns>
        public string GetCachePath(CachePath type)
        {
            string result = "";
            // Each listed CachePath maps to the cache manager's folder of the same kind; any other
            // value gives an empty string.
            switch (type)
            {
                case CachePath.File:
                    result = _cacheMgr.GetCacheDir(CachePath.File);
                    break;
                case CachePath.LocalFile:
                    result = _cacheMgr.GetCacheDir(CachePath.LocalFile);
                    break;
                case CachePath.LoGo:
                    result = _cacheMgr.GetCacheDir(CachePath.LoGo);
                    break;
                case CachePath.Other:
                    result = _cacheMgr.GetCacheDir(CachePath.Other);
                    break;
                case CachePath.Plugin:
                    result = _cacheMgr.GetCacheDir(CachePath.Plugin);
                    break;
                case CachePath.Temp:
                    result = _cacheMgr.GetCacheDir(CachePath.Temp);
                    break;
            }
            return result;
        }

        /// <summary>
        /// 暂停之后的资源删除处理
        /// </summary>
        /// <param name="listResInfo">需要删除的资源名字的数组</param>
        public void DeleteCacheWhenStop(List<ResDownloadTask> listResInfo)
        {
            for (int num = 0; num < listResInfo.Count; num++)
            {
                // Only FILE, LOGO and URL entries delete anything; PreFile and any other type are
                // passed over.
                switch (listResInfo[num].ResParamenterGet.resType)
                {
                    case ResType.FILE:
                        {
                            DelFileCacheByModel(listResInfo[num].ResParamenterGet.fileModel);
                        }
                        break;
                    case ResType.LOGO:
                        {
                            DelLogoRes(listResInfo[num].ResParamenterGet.logoModel);
                        }
                        break;
                    case ResType.URL:
                        {
                            DeleFileByUrl(listResInfo[num].ResParamenterGet.Url);
                        }
                        break;
                }
            }
        }
		/// <summary>
		/// 清除文件存储
		/// </summary>
		/// <param name="type">类型</param>
		public void CleanCacheFiles(CachePath type)
		{
            // Running downloads are stopped before any folder except LocalFile is cleared.
            if (type != CachePath.LocalFile)
            {
                //此时停止当前下载
                _downloadMgr.StopAllDownloadTask();
            }
            _cacheMgr.CleanCacheFiles(type);
        }

        /// <summary>
        /// 清除之前缓存的Lod后缀信息
        /// </summary>
        /// <param name="type">文件夹枚举类型</param>
        public void CleanCacheDate(CachePath type)
        {
            // All downloads are stopped before the cache manager's CacheCache runs for the folder
            // type.
            _downloadMgr.StopAllDownloadTask();
            _cacheMgr.CacheCache(type);
        }
		public List<string> GetAllCahceTmp()
		{
			List<string> list = new List<string>();

			var files = _cacheMgr.GetAllFileCache();
			foreach (var file in files)
			{
				// Only records whose ResourceId is a GUID are listed, in cache order. Several
				// records for one resource, such as other LODs or styles, give repeated IDs.
				if (IsGuid(file.ResourceId))
				{
					list.Add(file.ResourceId);
					continue;
				}
			}
			return list;
		}

		public Dictionary<string, string> GetAllUrlFileInfo()
		{
            Dictionary<string, string> infos = new Dictionary<string, string>();
            List<FileCacheData> datas = _cacheMgr.GetAllFileCache();
            for (int i = 0; i < datas.Count; i++)
            {
                FileCacheData temp = datas[i];
                if (temp == null)
                {
                    continue;
                }
                // Records whose ResourceId is a GUID are skipped, as are empty IDs. What remains
                // are the URL-keyed records saved by GetFileByUrl.
                if (IsGuid(temp.ResourceId))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(temp.ResourceId))
                {
                    continue;
                }
                string localUrl = _cacheMgr.GetUrlFilePath(temp);
                // For a URL recorded more than once, the path of the last record wins.
                if (infos.ContainsKey(temp.ResourceId))
                {
                    infos[temp.ResourceId] = localUrl;
                }
                else
                {
                    infos.Add(temp.ResourceId,localUrl);
                }
            }

			return infos;
		}

		/// <summary>
		/// 清除缓存文件
		/// </summary>
		public void ClearCacheFile()
		{
			// The File folder is deleted recursively, the file records are cleared, and the cache
			// path is set up again. The logo and other folders are left in place.
			DirectoryInfo dir = new DirectoryInfo(_cacheMgr.GetCacheDir(CachePath.File));
			if (dir.Exists)
			{
				dir.Delete(true);
			}
			_cacheMgr.ClearFileCache();
			_cacheMgr.SetCachePath();
		}

		public void CloseCache()
		{
			_cacheMgr.CloseCache();
		}

		public void RefreshCache()
		{
			_cacheMgr.ReFreshCache();
		}

        /// <summary>
        /// 检查Logo传入的参数进行操作,预先减少消耗
        /// </summary>
        /// <param name="logoInfo">logo数据</param>
        /// <param name="callBackData">下载操作的回调</param>
        /// <returns>延后的处理逻辑</returns>
        private bool CheckLogoData(DownLoadLogoData logoInfo, out DelegateLogoData callBackData)
        {
            //首先进行下面的检查工作，忽略了本地是否存在之类的情况，单纯进行参数的判断，减少计算
            string paramError = "";
            // Settles requests that need no cache or network check. A null logoModel, an empty or
            // malformed GUID, or offline mode give a ready result and true; otherwise callBackData
            // is null and the result is false. logoInfo itself must not be null.
            if (logoInfo.logoModel == null)
            {
                DownloadData logoData = new DownloadData("", "", LODValue.LOD0, "", "", "传入的logoModel为null ",
                                                           ResStyle.NONE, false, "","");
				logoData.ErrorCode = ResFactoryErrorCode.ParameterError;
				logoData.TaskID = logoInfo.taskID;
				callBackData = new DelegateLogoData(logoData, logoInfo.logoModel);
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(logoInfo.logoModel.ResourceID))
                {
                    paramError = "传入的GUID为空";
                }
                else
                {
                    if (!IsGuid(logoInfo.logoModel.ResourceID))
                    {
                        MyDebug.Log("传入的GUID不符合规范：：：" + logoInfo.logoModel.ResourceID, LogType.Error);
                        paramError = "传入的GUID不符合规范：：：" + logoInfo.logoModel.ResourceID;
                    }
                }
                if (!string.IsNullOrEmpty(paramError))
                {
                    DownloadData logoData = new DownloadData("", logoInfo.logoModel.ResourceID, LODValue.LOD0,
                                                  "", "", paramError,
                                                  ResStyle.NONE, false, "","");
					logoData.ErrorCode = ResFactoryErrorCode.ParameterError;
					logoData.TaskID = logoInfo.taskID;
					callBackData = new DelegateLogoData(logoData, logoInfo.logoModel);
                    return true;
                }

                else if (IsOffline)
                {
                    // Offline mode returns the cached logo path. When the file is missing, it
                    // returns an error with ResourceNotFound.
                    string localPath = GetLogoPathByModel(logoInfo.logoModel);
                    DownloadData temp = new DownloadData(logoInfo.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, "",
                                                       localPath, string.IsNullOrEmpty(localPath) ? "资源不存在" : ""
                                                     , ResStyle.NONE, false, "","");
					temp.TaskID = logoInfo.taskID;
					if (!string.IsNullOrEmpty(temp.Error))
                    {
                        //错误码修正
                        temp.ErrorCode = ResFactoryErrorCode.ResourceNotFound;
                    }

                    callBackData = new DelegateLogoData(temp, logoInfo.logoModel);
                    return true;
                }
                else
                {
                    callBackData = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// 检查Logo数据限制的参数在什么参数
        /// </summary>
        /// <param name="logoInfo">数据模型</param>
        /// <param name="callBack">回调函数，传出为false时可以执行回调，返回为true时，中间函数直接return</param>
        ///<param name="localPath">这两个必须传出是因为后面继续的逻辑中用到了这些数据</param>
        ///<param name="isLoalExits">这两个必须传出是因为后面继续的逻辑中用到了这些数据</param>
        ///<param name="logoCache">这两个必须传出是因为后面继续的逻辑中用到了这些数据</param>
        /// <returns>返回真假true时候可以return一下</returns>
        private bool CheckLogoDataArgument(DownLoadLogoData logoInfo, out DelegateLogoData callBack, out string localPath,
                                           out LogoCacheData logoCache, out bool isLoalExits)
        {
            // Returns true only when a local file exists and IsCheckUpdate is off, with the cached
            // logo as the result. With a local file and isAlwaysNew, it returns false but hands
            // back the local result and clears the task's progress. In every other case callBack
            // is null.
            logoCache = _cacheMgr.FindLogoCacheByModel(logoInfo.logoModel);
            isLoalExits = LocalLogoExists(logoCache, out localPath);
            DelegateLogoData localLogo = null;
            if (isLoalExits)
            {
                if (!IsCheckUpdate)
                {
                    DownloadData loacalExitsInfo = new DownloadData(logoCache.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, logoCache.Version, localPath, "", ResStyle.NONE, true, "","");
					loacalExitsInfo.TaskID = logoInfo.taskID;
					callBack = new DelegateLogoData(loacalExitsInfo, logoInfo.logoModel);
                    return true;
                }
                if (logoInfo.logoModel.isAlwaysNew)
                {
                    DownloadData loacalExitsInfo = new DownloadData(logoCache.Id, logoInfo.logoModel.ResourceID, LODValue.LOD0, logoCache.Version, localPath, "", ResStyle.NONE, true, "","");
					loacalExitsInfo.TaskID = logoInfo.taskID;
					localLogo = new DelegateLogoData(loacalExitsInfo, logoInfo.logoModel);
                    //这种模式下不进行多余的进度条更新
                    DownloadQueueMgr.Instance.SetProgressNull(logoInfo.taskID);
                }
            }  
            callBack = localLogo;
            return false;
        }

		/// <summary>
		/// Registers with the download queue the size of the asset a model will use. Without a
		/// metadata object it uses the one NetResInfoMgr holds for the ResourceId, and it does
		/// nothing if there is none or no asset matches.
		/// </summary>
		private void UpdatePreDownData(string taskID, DownloadModel model, InterFaceType interfaceType,List<QUANONEXAsset> assets = null, VelnoTix resource = null)
		{
            if (resource == null)
                resource = NetResInfoMgr.Instance.FindVelnoTixInfo(model.ResourceId);
			if (resource == null)
				return;
			List<QUANONEXAsset> techInfo = resource.Assets;
			// For a combined config resource in PreDownLoad mode, ExactMatch is switched on before
			// the asset is chosen, and the change stays on the model.
			bool isConfig = IsCombineRes(techInfo);
			if (isConfig && interfaceType.CompareTo(InterFaceType.PreDownLoad) == 0)
				model.ExactMatch = true;
			QUANONEXAsset storge = null;
			string linkUrl = "";
			UtilityMethod.GetAssetStorage(resource, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch, out linkUrl, out storge);
			if (storge != null)
			{
				DownloadQueueMgr.Instance.UpdateBatchProgress(taskID, model.Id, storge.Size, 0);
			}
		}

		/// <summary>
		/// 模型对比操作
		/// </summary>
		/// <param name="NowModels">现在的对象</param>
		/// <param name="model">需要对比的操作</param>
		/// <returns>返回对比成功不成功的结果</returns>
		private bool IsModelAbsent(List<DownloadModel> NowModels, DownloadModel model)
		{
			// Returns false as soon as an entry has the same ResourceId, Lod and style, compared
			// as strings; category and ExactMatch are ignored. An empty list gives true.
			for (int i = 0; i < NowModels.Count; i++)
			{
				if (NowModels[i].ResourceId == model.ResourceId && NowModels[i].Lod.ToString() == model.Lod.ToString()
				&& NowModels[i].resStyle.ToString() == model.resStyle.ToString())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the dependency tree through metadata requests. Each node adds its direct
		/// dependencies to its own result and to the shared pending list, then recurses. When a
		/// child reports, the node merges the child's results without duplicates, removes the child
		/// from pending and reports again. Callers act when pending is empty. Example: root A needs
		/// B and C, and B needs D; pending grows to B, C, D. D reports, then B reports D to A;
		/// after C reports, pending is empty and A's caller gets B, C, D.
		/// </summary>
		private void GetLinkGuids(DownloadModel model, GetLinkFinished finished, 
			List<DownloadModel> listTaskModels, Dictionary<string, bool> isCheckOver, string strCoverage)
		{
            List<DownloadModel> listLinkModels = new List<DownloadModel>();
            //由于调用方做了过滤，ProductID此时在model传入里面时已经表了对应数据，
            //调用方调用预下载依赖时应该进行约定
            _downloadMgr.GetMeta(model.RequestResourceID, model.Tenant_Id, model.StrCoverage, delegate (VelnoTix info, string error)
            {
                // A failed lookup reports the node's list, still empty here, so the parent's
                // handler can remove this node from pending and the walk can finish.
                if (info == null || (info != null && info.Assets == null) || !string.IsNullOrEmpty(error))
                {
                    //保证调用结果不会报错
                    MyDebug.Log("网络请求异常（可能原因：传入的GUID在NDR上找不到或者网络连接有问题）", LogType.None);
                    //此时存在同级别但是先后的递归模式，所以应该在回调的时候处理一次这个信息的问题，让递归返回一次，由于上一层不存在问题所以上一层会继续执行
                    finished(listLinkModels);
                }
                else
                {
					//先判断一下是否操作过，假如操作过那么不进行。完，可以有错误，但是不能重复依靠，此时就不关心返回结果了，因此应该直接结束
					//忽略父级结点
					bool isVisited = false;
					// A node already expanded is treated as a leaf, which stops cycles and
					// repeated subtrees. Only nodes that had dependencies are recorded as visited.
					if (isCheckOver.ContainsKey(model.ResourceId))
					{
						isVisited = true;
					}

                    DownloadListIDInfo listIds = new DownloadListIDInfo();
                    if (info != null)
                    {
                       // Dependencies are parsed with this node's RequestResourceID as prefix and
                       // its ExactMatch flag. Malformed GUIDs are still included, and callers
                       // check them.
                       listIds = ParsingInfo(model.RequestResourceID, info.GetDirectDependencies(), model.ExactMatch);
                    }
                    if (listIds.ListID.Count == 0 || isVisited)
                    {
                        //此时已经到达末端了，应该立即结束，理论上是可以正常运行到此时的，因为其余的错误应该在解析的时候进行过
                        finished(listLinkModels);
                    }
                    else
                    {
						if (!isCheckOver.ContainsKey(model.ResourceId))
						{
							isCheckOver.Add(model.ResourceId, true);
						}
                       //此时存在信息，那么继续递归
                       for (int i = 0; i < listIds.ListID.Count; i++)
                        {
                            //中间记录有哪些结点，然后对比结点，防止重复添加的问题
                            listLinkModels.Add(listIds.ListID[i]);
							// All children enter pending before any recursion starts, so pending
							// cannot become empty while a sibling is still outstanding.
							listTaskModels.Add(listIds.ListID[i]);
						}
						//不同根节点下的每一个资源都经过递归把每个资源的依赖项都检查一遍，最后合起来
						for (int num = 0; num < listIds.ListID.Count; num++)
						{
							var infoModel = listIds.ListID[num];
							GetLinkGuids(infoModel,delegate (List<DownloadModel> ret)
							{
								if (ret != null)
								{
									for (int j = 0; j < ret.Count; j++)
									{
										// Results from a child are merged by ResourceId, Lod and
										// style, so a model reached through two branches appears
										// once.
										if (IsModelAbsent(listLinkModels, ret[j]))
										{
											DownloadModel tmpModel = ret[j];
											listLinkModels.Add(tmpModel);
										}
									}

									// IsModelAbsent returns false when infoModel is present, so
									// this removes the finished child from the pending list.
									if (!IsModelAbsent(listTaskModels, infoModel))
									{
										//当前判断的信息中有重复的值，应该冲父级数组中去掉
										listTaskModels.Remove(infoModel);
									}
									// The node reports after each child report, so its parent
									// receives partial lists along the way. The report made when
									// pending becomes empty carries the whole tree.
									finished(listLinkModels);
								}
							}, listTaskModels, isCheckOver, infoModel.StrCoverage);
						}
                    }
                }
            });
        }

        /// <summary>
        /// 获取此多个资源的字节总数
        /// </summary>
        /// <param name="models">模型集合</param>
        /// <param name="finished">回调</param>
        /// <param name="bPreDownLoad">是否为预下载模式</param>
        private void GetTotalBytes(List<DownloadModel> models, GetTotalBytesFinished finished,bool bPreDownLoad)
        {
            // Sends one GetMetas request for all models, using the first model's tenant and
            // coverage, and sums the size of each model's selected asset. In strict mode
            // (bPreDownLoad), a model without a matching asset or with a failed lookup ends the
            // call with isSuccess false; otherwise such a model only clears bCountCorrect.
            ResFileSizeData data = new ResFileSizeData();
            // A null or empty list fails with both flags false and makes no request.
            if (models == null || models.Count == 0)
            {
                data.isSuccess = false;
                data.bCountCorrect = false;
                finished(data);
                return;
            }
            double totalBytes = 0;


            //为了效率所有资源的信息只请求一次
            string tanent = "";
            string coverage = "";
            List<string> conditions = new List<string>();
            for (int i = 0; i < models.Count; i++)
            {
                var model = models[i];
                conditions.Add(model.RequestResourceID);
            }
            tanent = models[0].Tenant_Id;
            coverage = models[0].StrCoverage;

            bool isContinueFor = false;

            _downloadMgr.GetMetas(conditions, tanent, coverage, delegate (List<VelnoTix> successinfos, List<BatchMetasRequestError> failInfos, string error)
            {
				//发现请求不到情况，应该全部设置为false
				if (successinfos.Count == 0 && failInfos.Count == 0)
				{
					// A reply with neither successes nor failures fails the whole call.
					data.isSuccess = false;
					finished(data);
					return;
				}
				for (int i = 0; i < models.Count; i++)
                {
                    var prmodel = models[i];

					//如果已知，那么直接进行判断
					isContinueFor = false;
					for (int j = 0; j < successinfos.Count; j++)
					{
						var infoData = successinfos[j];
						// Replies are matched by the model's ResourceId, not by the
						// RequestResourceID that was sent.
						if (prmodel.ResourceId.CompareTo((string)infoData.Id) == 0)
						{
							//此时说明请求的模型在属性数组中有找到
							isContinueFor = true;
							QUANONEXAsset storge = null;
							string linkUrl = "";
							UtilityMethod.GetAssetStorage(infoData, prmodel.VrLifeCategory, "", "", prmodel.Lod, prmodel.resStyle, prmodel.ExactMatch, out linkUrl, out storge);
							if (storge == null)
							{
								//应该给予false信息
								data.bCountCorrect = false;
								//预下载模式下直接返回失败
								if (bPreDownLoad)
								{
									data.isSuccess = false;
									finished(data);
									return;
								}
							}
							else
							{
								totalBytes += storge.Size;
							}
						}
					}
					if (isContinueFor)
					{
						continue;
					}
					// A model absent from both lists neither adds bytes nor clears bCountCorrect.
					for (int failNum = 0; failNum < failInfos.Count; failNum++)
					{
						var failData = failInfos[failNum];
						if (prmodel.ResourceId.CompareTo(failData.resource_id) == 0)
						{
							//应该给予false信息
							data.bCountCorrect = false;
							//预下载模式下直接返回失败
							if (bPreDownLoad)
							{
								data.isSuccess = false;
								finished(data);
								return;
							}
						}
					}
                }
                // Reaching this point counts as success even when some sizes were missing.
                // bCountCorrect tells the caller whether the byte total covers every model.
                data.isSuccess = true;    //执行完操作后即可改为true
                data.bytes = totalBytes;
                finished(data);
            });
        }

        /// <summary>
        /// 解析获取的dependences信息
        /// </summary>
        /// <param name="ListIDInfo">dependences信息</param>
        /// <returns>解析下来的model信息</returns>
        private DownloadListIDInfo ParsingInfo(string rootResourceID, IReadOnlyList<string> ListIDInfo, bool exactMatch)
        {
            // Turns dependency strings of the form guid, guid_x or guid_x_y into DownloadModels. A
            // null list gives an empty successful result, and empty strings are skipped.
            DownloadListIDInfo results = new DownloadListIDInfo();
            results.isSuccess = true;
            if (ListIDInfo == null)
            {
                return results;
            }
            for (int i = 0; i < ListIDInfo.Count; i++)
            {
                if (string.IsNullOrEmpty(ListIDInfo[i]))
                {
                    continue;
                }
                string[] strs = ListIDInfo[i].Split('_');
                // A malformed GUID is logged and marks isSuccess false, but its model is still
                // created below.
                if (!IsGuid(strs[0]))
                {
                    results.isSuccess = false;
                    MyDebug.Log("预下载依赖的GUID格式有问题!  ::: " + ListIDInfo[i], LogType.Warning);
                }
                // Strings with more than three parts match no case and are dropped.
                switch (strs.Length)
                {
                    case 3:
                        DownloadModel tempModel1 = new DownloadModel(strs[0], ConversionString.GetLodValue(strs[1]),
                                                            ConversionString.GetStyleValue(strs[2]));
                        tempModel1.ExactMatch = exactMatch;
                        // RequestResourceID is the parent's request ID, a caret and the dependency
                        // GUID. A dependency G found under root R is requested as R^G, and G's own
                        // children as R^G^child.
                        tempModel1.RequestResourceID = rootResourceID + "^" + strs[0];
                        results.ListID.Add(tempModel1);
                        break;
                    case 2:
                        DownloadModel tempModel = new DownloadModel();
                        // With two parts, the second is read as a LOD if ConversionString accepts
                        // it as one, with style NONE. Otherwise it is read as a style, with LOD0.
                        if (ConversionString.IsLodValue(strs[1]))
                        {
                            //logo默认为当前版本
                            tempModel = new DownloadModel(strs[0], ConversionString.GetLodValue(strs[1]), ResStyle.NONE);
                        }
                        else
                        {
                            //avatar默认为LOD0
                            tempModel = new DownloadModel(strs[0], LODValue.LOD0, ConversionString.GetStyleValue(strs[1]));
                        }
                        tempModel.ExactMatch = exactMatch;
                        tempModel.RequestResourceID = rootResourceID + "^" + strs[0];
                        results.ListID.Add(tempModel);
                        break;
                    // A bare GUID gets LOD0 and style NONE.
                    case 1:
                        //都是默认值 avatar默认为LOD0且是当前版本
                        DownloadModel tempModel2 = new DownloadModel(strs[0], LODValue.LOD0, ResStyle.NONE);
                        tempModel2.ExactMatch = exactMatch;
                        tempModel2.RequestResourceID = rootResourceID + "^" + strs[0];
                        results.ListID.Add(tempModel2);
                        break;
                }
            }
            return results;
        }

		/// <summary>
		/// 判断是否是Config打过的包，是则返回true,否则为false
		/// </summary>
		private bool IsCombineRes(IReadOnlyList<QUANONEXAsset> tech_info)
		{
			// True only when some asset flag contains config and some asset flag contains
			// _U3D2017.4.5f1; both may be on the same asset. Matching is case-sensitive, and an
			// empty list gives false.
			bool isConfig = false;
			int xmlNum = 0;
			int u3d2017_4_5f1Num = 0;
			for (int i = 0; i < tech_info.Count; i++)
			{
				if (tech_info[i].Flag.Contains("config"))
				{
					xmlNum = 1;
				}
				if (tech_info[i].Flag.Contains("_U3D2017.4.5f1"))
				{
					u3d2017_4_5f1Num = 1;
				}
			}
			if (xmlNum > 0 && u3d2017_4_5f1Num > 0)
			{
				isConfig = true;
			}
			return isConfig;
		}

        /// <summary>
        /// 判断服务器上的资源更新时间和缓存文件里的时间是否一致
        /// </summary>
        /// <param name="versionTime">服务器返回的时间</param>
        /// <param name="last_updateTime">缓存的时间</param>
        /// <returns>bool true时间一致，false时间不一致</returns>
        private bool IsUpdateTimeEqual(string versionTime, string last_updateTime)
        {
            // Both strings are parsed with Convert.ToDateTime in the current culture and compared
            // to the tick. A string that does not parse logs an error and makes the answer false,
            // even when both strings are identical. A null string becomes DateTime.MinValue, so
            // two nulls compare equal.
            DateTime versionDate = new DateTime();
            DateTime lastUpdate = new DateTime();
            try
            {
                versionDate = Convert.ToDateTime(versionTime);
                lastUpdate = Convert.ToDateTime(last_updateTime);
            }
            catch(Exception ex)
            {
                MyDebug.Log(ex.Message + "__ 此错误是version时间格式版本不对", LogType.Error);
                return false;
            }
            if (versionDate.CompareTo(lastUpdate) == 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 本地文件是否存在
        /// </summary>
        /// <param name="model">模型信息</param>
        /// <param name="localPath">保存的本地路径</param>
        /// <returns>是否存在</returns>
        private bool IsLocalLogoExist(LogoModel model, out string localPath)
        {
            // Resolves the logo path straight from the model through the cache manager, without
            // the LogoCacheData record that LocalLogoExists goes through.
            localPath = _cacheMgr.FindLogoPathByModel(model);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 传入的缓存信息在本地查找是否有资格物体存在
        /// </summary>
        /// <param name="data">缓存信息数据</param>
        /// <param name="localPath">返回的本地路径</param>
        /// <returns>是否存在</returns>
        private bool LocalLogoExists(LogoCacheData data, out string localPath)
        {
            if (data == null || string.IsNullOrEmpty(data.LogoPath))
            {
                localPath = "";
                return false;
            }
            // The record's LogoPath is turned into a full path by LogoFilePath, and both a
            // resolved path and an existing file are required.
            localPath = _cacheMgr.LogoFilePath(data.LogoPath);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return true;
            }
            else return false;
        }


        /// <summary>
        /// 查找本地对应的文件是否存在 ，如果platform为null，以当前运行环境的平台为准
        /// </summary>
        /// <param name="resourceId">文件标识符</param>
        /// <param name="category">文件类别</param>
        /// <param name="platform">平台</param>
        /// <param name="lod">LOD值</param>
        /// <param name="localPath">本地路径</param>
        /// <returns>局部文件是否存在</returns>
        private bool IsLocalFileExist(string resourceId, string category, string platform,LODValue lod, out string localPath,ResStyle resStyle = ResStyle.NONE)
        {
            // An empty category falls back to GetDefaultCategory, and an empty or NONE platform
            // falls back to the running platform. The lookup passes exactMatch as false.
            if (string.IsNullOrEmpty(category))
            {
                category = GetDefaultCategory().ToString();
            }
            if (string.IsNullOrEmpty(platform) || platform == Platform.NONE.ToString())
            {
                platform = UtilityMethod.GetPlatform();
            }
            localPath = _cacheMgr.GetFilePathByResourceId(resourceId, category,platform,"", lod, resStyle,false);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 判断本地缓存中的文件是否存在
        /// </summary>
        /// <param name="cacheData">缓存信息</param>
        /// <param name="localPath">返回的本地真实路径</param>
        /// <returns></returns>
        private bool IsLocalFileExists(FileCacheData cacheData, out string localPath)
        {
            if (cacheData == null)
            {
                localPath = "";
                return false;
            }
            // The cache record is resolved to a path by GetFilePath, and the file must exist.
            // localPath is set even when the file is missing.
            localPath = _cacheMgr.GetFilePath(cacheData);
            if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取默认的Category
        /// </summary>
        /// <returns>默认的Category</returns>
        private FileCategory GetDefaultCategory()
        {
            // Always FileCategory.NONE.
            return FileCategory.NONE;
        }

        /// <summary>
        /// 通过本地路径获取文件名
        /// </summary>
        /// <param name="localPath">本地的路径单</param>
        /// <returns>文件的名字</returns>
        private string GetFileName(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return "";
            }
            try
            {
                // FileInfo.Name is the part after the last directory separator. A path the
                // framework rejects raises an exception, which is caught and turned into an empty
                // name, as is a null or empty input.
                FileInfo info = new FileInfo(localPath);
                return info.Name;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
