/*
 * Builds search requests for resource metadata and hands each one to a MetaRequester together with
 * the caller's callback. Most search methods start a fresh GqlHelper and let the private
 * Add*Filter helpers append conditions for type, tags, words, lifecycle status, update date or
 * labels. They then put the combined filter string into a ResSearchRequestBody with the fixed
 * include fields and a capped limit. GetResList skips the helper and sends caller-built filter
 * strings as they are. Results arrive only through the finished callback, since the methods return
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Main;
using SolvaRel.Service.Protocol;
using SolvaRel.Service.Query;
using UnityEngine;

namespace SolvaRel.Service
{
    /// <summary>
    /// description: elastic search
    /// </summary>
    public class ESRequestService
    {
        /// <summary>
        /// Fields requested in every search body, shared by all four search methods.
        /// </summary>
        private const string StrInclude = "TI,CP,TAG,ST"; 

        /// <summary>
        /// The instance is created on first access and reused afterwards; creating it also builds
        /// the MetaRequester held in _quanonexProxy.
        /// </summary>
        public static ESRequestService Instance {
        get => _instance ?? (_instance = new ESRequestService());
        }

        public void GetResListByTags(string resTypeCode, List<string> tagIDs, string words,int nOffset,int limit, Action<QueryResMetasResponse> finished,Joint joint = Joint.And,
            ResLifeCycleStatus resStatus = ResLifeCycleStatus.ALL,string updateDate="",QUANONEXRepo repo = null)
        {
            //搜索gql
            var gqlHelper = new GqlHelper();
            // Each of these helpers adds nothing when its input is empty, or ALL for status, so
            // that field stays unrestricted.
            AddResTypeFilter(resTypeCode, gqlHelper);
            AddTagsFilter(tagIDs,gqlHelper,joint); 
            AddWordsFilter(words,gqlHelper);
            AddStatusFilter(resStatus,gqlHelper);
            AddUpdatDateFilter(updateDate,gqlHelper);
            
            Debug.Log("gql = "+gqlHelper.GetFilter());
            var body = new ResSearchRequestBody()
            {
                Offset = nOffset, //起始位置
                Limit = CheckLimit(limit),    //获取数量
                Include = StrInclude,                         
                Filter = gqlHelper.GetFilter(),
            };
            // A null repo falls back to QUANONEXRepo.DefaultRepo.
            _quanonexProxy.GetResListByCategoryTag(repo??QUANONEXRepo.DefaultRepo, body, finished);
        }
        /// <summary>
        /// Labels are matched with eq, and labelJoint is sent as "and" or "or" between the label
        /// values.
        /// </summary>
        public void LabelsPreciseSearch(string resTypeCode, List<string> tagIDs,List<string> labels,int nOffset,int limit,Joint labelJoint,Action<QueryResMetasResponse> finished,
            Joint tagJoint = Joint.And,QUANONEXRepo repo = null,ResLifeCycleStatus resStatus = ResLifeCycleStatus.ALL)
        {
            //搜索gql
            var gqlHelper = new GqlHelper();
            AddResTypeFilter(resTypeCode, gqlHelper);
            AddTagsFilter(tagIDs,gqlHelper,tagJoint);
            AddStatusFilter(resStatus,gqlHelper);
            AddLabelFilter(labels,gqlHelper,Operator.Equal,labelJoint);
            
            Debug.Log("gql = "+gqlHelper.GetFilter());
            var body = new ResSearchRequestBody()
            {
                Offset = nOffset, //起始位置
                Limit = CheckLimit(limit),    //获取数量
                Include = StrInclude,                         
                Filter = gqlHelper.GetFilter(),
            };
            _quanonexProxy.GetResListByCategoryTag(repo??QUANONEXRepo.DefaultRepo, body, finished);
        }
        /// <summary>
        /// Differs from LabelsPreciseSearch in two ways: the caller picks the label operator, and
        /// labels are always joined with "or".
        /// </summary>
        public void LabelsFuzzySearch(string resTypeCode, List<string> tagIDs,List<string> labels,int nOffset,int limit,Operator labelOperator,
            Action<QueryResMetasResponse> finished,Joint tagJoint = Joint.And,QUANONEXRepo repo = null,ResLifeCycleStatus resStatus = ResLifeCycleStatus.ALL)
        {
            //搜索gql
            var gqlHelper = new GqlHelper();
            AddResTypeFilter(resTypeCode, gqlHelper);
            AddTagsFilter(tagIDs,gqlHelper,tagJoint); 
            AddStatusFilter(resStatus,gqlHelper);
            AddLabelFilter(labels,gqlHelper,labelOperator,Joint.Or);
            Debug.Log("gql = "+gqlHelper.GetFilter());
            var body = new ResSearchRequestBody()
            {
                Offset = nOffset, //起始位置
                Limit = CheckLimit(limit),    //获取数量
                Include = StrInclude,                         
                Filter = gqlHelper.GetFilter(),
            };
            _quanonexProxy.GetResListByCategoryTag(repo??QUANONEXRepo.DefaultRepo, body, finished);
        }

        /// <summary>
        /// Both filter strings are passed through unchanged, because no helper builds or checks
        /// them, so the caller must supply complete filters.
        /// </summary>
        public void GetResList(string qglFilter, string notFilter,int nOffset,int limit, Action<QueryResMetasResponse> finished,QUANONEXRepo repo = null)
        {
            var body = new ResSearchRequestBody()
            {
                Offset = nOffset, //起始位置
                Limit = CheckLimit(limit),    //获取数量
                Include = StrInclude,                         
                Filter = qglFilter,
                NotFilter = notFilter,
            };
            _quanonexProxy.GetResListByCategoryTag(repo??QUANONEXRepo.DefaultRepo, body, finished);
        }
        /// <summary>
        /// Caps the page size at 500, so 800 becomes 500 and 20 stays 20. Any value at or below
        /// 500, including zero or a negative, passes unchanged.
        /// </summary>
        int CheckLimit(int limit)
        {
            return limit > 500 ? 500 : limit;
        }

        /// <summary>
        /// Initialized when the singleton is constructed, using Context.Instance as it is at that
        /// moment.
        /// </summary>
        private readonly MetaRequester _quanonexProxy = new MetaRequester(Context.Instance);

        //查询添加资源类型过滤条件
        void AddResTypeFilter(string resTypeCode,GqlHelper gqlHelper)
        {
            if (!String.IsNullOrEmpty(resTypeCode))
            {
                gqlHelper?.AddParam("resource.resource_type_code",resTypeCode,"eq");
            }
        }
        //查询添加words模糊匹配filter
        void AddWordsFilter(string words, GqlHelper gqlHelper)
        {
            if (String.IsNullOrEmpty(words))
            {
                return;
            }
            gqlHelper?.AddParam("resource.words", words,"match");
        }

        //查询添加标签过滤条件
        void AddTagsFilter(List<string> tagIDs, GqlHelper gqlHelper, Joint join = Joint.And)
        {
            // A null or empty tag list adds no tag condition.
            if (tagIDs == null || !(tagIDs.Count > 0)) return;

            // All tag IDs go into one condition, and join selects "and" or "or" between them.
            gqlHelper?.AddParam("resource_container.tags", tagIDs, "eq",
                join == Joint.And ? "and" : "or");
        }

        void AddStatusFilter(ResLifeCycleStatus status, GqlHelper gqlHelper)
        {
            // ALL yields null, so neither branch runs and no status condition is added.
            var statuses = GetStatus(status);
            // Several selected statuses become one in-list condition and a single status becomes
            // an eq condition. An empty list adds nothing.
            if (statuses?.Count > 1)
            {
                gqlHelper?.AddInParams("resource_container.status",statuses);
            }else if (statuses?.Count == 1)
            {
                gqlHelper?.AddParam("resource_container.status",statuses[0],"eq");
            }
        }

        List<string> GetStatus(ResLifeCycleStatus status)
        {
            if(status == ResLifeCycleStatus.ALL) return null;
            string[] names = Enum.GetNames(typeof(ResLifeCycleStatus)); //所有生命周期枚举值
            // Keeps every named member other than ALL whose flag bits are all set in status and
            // returns their names. For example, a value combining two members yields both names,
            // which leads to an in-list filter.
            return names.Select(item => (ResLifeCycleStatus) Enum.Parse(typeof(ResLifeCycleStatus), item))
                .Where(n => n != ResLifeCycleStatus.ALL).Where(n => status.HasFlag(n)).Select(n => n.ToString()).ToList();
        }

        void AddUpdatDateFilter(string updateDate, GqlHelper gqlHelper)
        {
            if (String.IsNullOrEmpty(updateDate))
            {
                return;
            }
            // The condition compares resource.update_time with the given string using "lt".
            gqlHelper?.AddParam("resource.update_time", updateDate,"lt");
        }

        void AddLabelFilter(List<string> labels, GqlHelper gqlHelper, Operator @operator = Operator.Equal,Joint join = Joint.And)
        {
            // Operator.Equal maps to "eq" and any other operator maps to "like".
            gqlHelper?.AddParam("resource.global_label",labels,
                @operator == Operator.Equal ? "eq" : "like", 
                join == Joint.And ? "and" : "or");
        }

        void AddTitleFilter(string title, GqlHelper gqlHelper)
        {
            gqlHelper?.AddParam("resource.global_title", title,"eq");
        }
        private static ESRequestService _instance = null;
    }
    
}
