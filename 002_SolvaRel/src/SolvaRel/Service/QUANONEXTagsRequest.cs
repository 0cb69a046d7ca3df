/*
 * Static helpers that query a repository's tags and report the result through a callback: either
 * the tags of one dimension or the child tags of one tag. The public methods check offset and
 * limit and fall back to QUANONEXRepo.DefaultRepo when no repository is given. The list queries
 * all meet in GetTagsList, which picks the MetaRequester call. Invalid input never reaches the
 * requester; instead the callback gets a QueryTagsResponse with bSuccess false and an error
 * message. GetTagCascades skips this path and calls MetaRequester directly.
 */
using System;
using SolvaRel.Service.Protocol;
using SolvaRel.Service.Query;
using SolvaRel.Main;
#pragma warning disable

namespace SolvaRel.Service
{
    /// <summary>
    /// 这里负责检索,已知的返回数据 为
    /// QueryResourceMultiVersionResponse
    /// QueryTagResponse
    /// TagCascadesResponse
    /// </summary>
    public class QUANONEXTagsRequest
    {
        /// <summary>
        /// A non-empty strTagCode takes priority over the dimension code, so the count comes from
        /// that tag's children; the dimension is queried only when the tag code is empty. Both
        /// paths ask for everything (isAll true) from offset 0 with limit 999. They report
        /// response.count, or 0 when bSuccess is false or errorMsg is non-empty.
        /// </summary>
        public static void GetResCategoryCount(string strTagDimensionCode, string strTagCode, Action<long> finished,QUANONEXRepo repo=null)
        {
            if (!string.IsNullOrEmpty(strTagCode))
            {
                GetResCategory(strTagCode, response =>
                {
                    if (response.bSuccess && string.IsNullOrEmpty(response.errorMsg))
                        finished?.Invoke(response.count);
                    else finished?.Invoke(0);
                },true,repo,0,999);
               
            }

            else
            {
                GetCategoryList(strTagDimensionCode, response =>
                {
                    if (response.bSuccess && string.IsNullOrEmpty(response.errorMsg))
                        finished?.Invoke(response.count);
                    else finished?.Invoke(0);

                },true,repo,0,999);
              
            }
           
        }

        public static void GetCategoryList(string strTagDimensionCode, Action<QueryTagsResponse> finished,
            bool isAll = false,QUANONEXRepo repo=null,int nOffset=0,int limit=5000)
        {
            // Negative paging is rejected before any request is made; unlike GetResCategory, a
            // limit above 5000 is passed on unchanged.
            if (nOffset < 0 || limit < 0)
            {
                QueryTagsResponse retResult = new QueryTagsResponse();
                retResult.bSuccess = false;
                retResult.errorMsg = "索引或者分页值不能小于0";
                finished?.Invoke(retResult);
                return;
            }
            GetTagsList(repo?? QUANONEXRepo.DefaultRepo, strTagDimensionCode, "", nOffset, limit, isAll, response =>
            {
                finished?.Invoke(response);
            });
        }

        public static void GetResCategory(string strTagCode, Action<QueryTagsResponse> finished,
            bool isAll = false, QUANONEXRepo repo=null,int nOffset = 0, int limit = 5000)
        {
            if (nOffset < 0 || limit < 0)
            {
                QueryTagsResponse retResult = new QueryTagsResponse();
                retResult.bSuccess = false;
                retResult.errorMsg = "索引或者分页值不能小于0";
                finished?.Invoke(retResult);
                return;
            }

            // Caps the page size, so a limit of 8000 is sent as 5000; a limit of 0 still passes
            // both checks.
            if (limit > 5000)
            {
                limit = 5000;
            }
            
            GetTagsList(repo ?? QUANONEXRepo.DefaultRepo, "", strTagCode, nOffset, limit, isAll, response =>
            {
                if(finished==null)return;
                finished.Invoke(response);
            });
        }

        /// <summary>
        /// 获取单个资源的标签级联
        /// </summary>
        /// <param name="tagPath">tag_path参数为资源标签路径字符串</param>
        /// <param name="onReceived"></param>
        /// <param name="repo"></param>
        public static void GetTagCascades(string tagPath, Action<TagCascades> onReceived,
            QUANONEXRepo repo = null)
        {
            var requester = new MetaRequester(Context.Instance);
            requester.GetTagCascades(repo ?? QUANONEXRepo.DefaultRepo, tagPath, onReceived);
        }

        private static void GetTagsList(QUANONEXRepo repo, string tagDimensionID, string tagID,
            int offset, int limit, bool isAll, Action<QueryTagsResponse> finished)
        {
            // Checked first, so a null repository is reported even when both codes are empty as
            // well.
            if (repo == null)
            {
                QueryTagsResponse retResult = new QueryTagsResponse();
                retResult.bSuccess = false;
                retResult.errorMsg = "项目资源库为空，请设置项目资源库";
                finished?.Invoke(retResult);
                return;
            }

            var requester = new MetaRequester(Context.Instance);
            if (string.IsNullOrEmpty(tagDimensionID) && string.IsNullOrEmpty(tagID))
            {
                QueryTagsResponse retResult = new QueryTagsResponse();
                retResult.bSuccess = false;
                retResult.errorMsg = "标签维度值与标签值都为空值，请检查输入参数";
                finished?.Invoke(retResult);
                return;
            }
            else if (!string.IsNullOrEmpty(tagID))
            {
                requester.GetChildTagsList(repo, tagID, offset, limit, isAll, finished);
            }
            else if (isAll)
            {
                requester.GetTagsList(repo, tagDimensionID, "", offset, limit, finished);
            }
            else
            {
                requester.GetTagsList(repo, tagDimensionID, "0", offset, limit, finished);
            }
        }
    }
}
