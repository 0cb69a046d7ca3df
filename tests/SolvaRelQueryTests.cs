/*
 * Checks SolvaRel's query, search and tag calls against data registered once in the static
 * constructor. That data is three resources with tags, status and en-US labels, plus a dim-a
 * dimension where t-car sits under t-vehicle. Each test turns an async or callback result into a
 * value by stepping frames until it arrives. It then compares the ids returned, so the filter each
 * call builds shows in which resources match. Bad filters, negative paging and unknown ids are
 * expected to come back as failures or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolvaRel.Service;
using SolvaRel.Service.Protocol;
using Xunit;

namespace Tests
{
    /// <summary>Queries, searches and tags of SolvaRel against the stand-in server.</summary>
    public class SolvaRelQueryTests
    {
        private const string Apple = "b0000001-0000-4000-8000-000000000001";
        private const string Car = "b0000001-0000-4000-8000-000000000002";
        private const string PearCar = "b0000001-0000-4000-8000-000000000003";
        private static readonly QUANONEXRepo Repo = new QUANONEXRepo("tenant", "container", "ak", "sk");

        /// <summary>
        /// A static constructor, so this data is registered once before any test in the class runs.
        /// </summary>
        static SolvaRelQueryTests()
        {
            TestServer.AddResource(Apple, new { resource_type_code = "image", tags = new[] { "t-fruit" }, status = "ONLINE", global_label = new Dictionary<string, string[]> { ["en-US"] = new[] { "apple", "red" } } });
            TestServer.AddResource(Car, new { resource_type_code = "image", tags = new[] { "t-car" }, status = "OFFLINE", global_label = new Dictionary<string, string[]> { ["en-US"] = new[] { "car", "blue" } } });
            // PearCar lists itself and then Car as its versions, which GetResourceVersionsAsync
            // returns in that order.
            TestServer.AddResource(PearCar, new { resource_type_code = "model", tags = new[] { "t-fruit", "t-car" }, status = "ONLINE", global_label = new Dictionary<string, string[]> { ["en-US"] = new[] { "pear" } }, versions = new[] { PearCar, Car } });
            // Top-level tags have parent "0". t-car's parent is t-vehicle, which makes it the only
            // child in the tree.
            JObject Tag(string id, string parent, int order) => JObject.FromObject(new { id, parent_id = parent, order_num = order, tag_dimension_id = "dim-a", global_tag_name = new Dictionary<string, string> { ["en-US"] = id } });
            TestServer.Write("tags.json", System.Text.Encoding.UTF8.GetBytes(new JObject
            {
                ["dimensions"] = JObject.FromObject(new Dictionary<string, object> { ["dim-a"] = new Dictionary<string, string> { ["en-US"] = "Kinds" } }),
                ["items"] = new JArray(Tag("t-fruit", "0", 1), Tag("t-vehicle", "0", 2), Tag("t-car", "t-vehicle", 3))
            }.ToString()));
            SolvaRelRequestTests.Client();
        }

        private static T Wait<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            TestPlayer.RunUntil(() => awaiter.IsCompleted);
            return awaiter.GetResult();
        }

        /// <summary>
        /// For callback APIs, the callback stores the result and frames run until it is non-null. T
        /// is restricted to classes so that null can mean not yet answered.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> call) where T : class
        {
            T result = null;
            call(r => result = r);
            TestPlayer.RunUntil(() => result != null);
            return result;
        }

        private static string[] Ids(QueryResMetasResponse response) => response.Items.Select(i => i.ResId).ToArray();

        [Fact]
        public void QueryAnswersEachCall()
        {
            var query = SolvaRelRequestTests.Client().Query;
            Assert.Equal(new[] { PearCar, Car }, Wait(query.GetResourceVersionsAsync(Repo, PearCar)).Select(id => id.ToString()));
            // Without the third argument only the two top-level tags come back. With true the
            // count includes t-car, giving three.
            Assert.Equal(new[] { "t-fruit", "t-vehicle" }, Wait(query.GetTagsFromTagDimensionAsync(Repo, "dim-a")).items.Select(t => t.id));
            Assert.Equal(3, Wait(query.GetTagsFromTagDimensionAsync(Repo, "dim-a", true)).count);
            Assert.Equal("t-car", Wait(query.GetTagsAsync(Repo, "t-vehicle")).items.Single().id);
            var cascades = Wait(query.GetTagCascadesAsync(Repo, "t-vehicle"));
            Assert.Equal("t-car", cascades.Hierarchies.Single().Children.Single().TagId);
            // Apple and PearCar both carry t-fruit. The second filter, on type model, removes
            // PearCar and leaves Apple alone.
            var search = Wait(query.GetResourceMetasAsync(Repo, "resource_container.tags in ('t-fruit')", "resource.resource_type_code eq 'model'"));
            Assert.Equal(new[] { Apple }, Ids(search));
            // Matching the word blue finds only Car, the one resource with that label.
            Assert.Equal(new[] { Car }, Ids(Wait(query.GetResourceMetasAndRecordKeywordAsync(Repo, "app", "resource.words match 'blue'", ""))));
            Assert.Contains("blue", Wait(query.GetKeywordEvritra(Repo, "app", "blu")));
            var meta = Wait(query.GetResourceMeta(Repo, Car));
            Assert.Equal(Car, meta.ResId);
            // An unknown id yields null rather than an exception.
            Assert.Null(Wait(query.GetResourceMeta(Repo, "b0000001-0000-4000-8000-0000000000ff")));
        }

        [Fact]
        public void MetaByCallbackGivesAnErrorWhenTheRequestFails()
        {
            var service = global::SolvaRel.Main.Context.Instance.GetService<global::SolvaRel.Service.Query.INDRService>();
            (VelnoTix meta, string error) result = default;
            // The callback receives either metadata or an error. Frames run until an error
            // arrives, and the meta must then be null.
            service.GetMeta("b0000001-0000-4000-8000-0000000000fd", "tenant", "container", (v, e) => result = (v, e));
            TestPlayer.RunUntil(() => result.error != null);
            Assert.Null(result.meta);
            Assert.NotEmpty(result.error);
        }

        [Fact]
        public void ESRequestServiceBuildsTheFilterOfEachSearch()
        {
            TestPlayer.Start();
            var es = ESRequestService.Instance;
            // image plus t-fruit gives Apple. With no type and two tags, the default join lets
            // through only PearCar, which has both.
            Assert.Equal(new[] { Apple }, Ids(Wait<QueryResMetasResponse>(f => es.GetResListByTags("image", new List<string> { "t-fruit" }, "", 0, 10, f))));
            Assert.Equal(new[] { PearCar }, Ids(Wait<QueryResMetasResponse>(f => es.GetResListByTags("", new List<string> { "t-fruit", "t-car" }, "", 0, 10, f))));
            // With Or and ALL status, OFFLINE Car is included. The date 2030-01-01 lets all three
            // through, while 2023-01-01 lets none through. With And and OFFLINE status, only Car
            // is returned.
            Assert.Equal(new[] { Apple, Car, PearCar }, Ids(Wait<QueryResMetasResponse>(f => es.GetResListByTags("", new List<string> { "t-fruit", "t-car" }, "", 0, 10, f, Joint.Or, ResLifeCycleStatus.ALL, "2030-01-01"))));
            Assert.Empty(Ids(Wait<QueryResMetasResponse>(f => es.GetResListByTags("", new List<string> { "t-fruit" }, "", 0, 10, f, Joint.Or, ResLifeCycleStatus.ALL, "2023-01-01"))));
            Assert.Equal(new[] { Car }, Ids(Wait<QueryResMetasResponse>(f => es.GetResListByTags("", new List<string> { "t-car" }, "", 0, 10, f, Joint.And, ResLifeCycleStatus.OFFLINE))));
            // Precise search with And needs both car and blue, and only Car has both. A fuzzy Like
            // on pea matches PearCar's label pear.
            Assert.Equal(new[] { Car }, Ids(Wait<QueryResMetasResponse>(f => es.LabelsPreciseSearch("", null, new List<string> { "car", "blue" }, 0, 10, Joint.And, f))));
            Assert.Equal(new[] { PearCar }, Ids(Wait<QueryResMetasResponse>(f => es.LabelsFuzzySearch("", null, new List<string> { "pea" }, 0, 10, Operator.Like, f))));
            // The second filter again removes models, so of the ONLINE resources only Apple is
            // left. A malformed filter ends with IsSuccess false rather than an exception.
            var page = Wait<QueryResMetasResponse>(f => es.GetResList("resource_container.status eq 'ONLINE'", "resource.resource_type_code eq 'model'", 0, 800, f));
            Assert.Equal(new[] { Apple }, Ids(page));
            Assert.False(Wait<QueryResMetasResponse>(f => es.GetResList("resource.title eq", "", 0, 10, f)).IsSuccess);
        }

        [Fact]
        public void TagsRequestListsCategoriesAndReportsBadArguments()
        {
            TestPlayer.Start();
            // Top-level tags only by default, and all three tags when true is passed.
            Assert.Equal(new[] { "t-fruit", "t-vehicle" }, Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetCategoryList("dim-a", f)).items.Select(t => t.id));
            Assert.Equal(3, Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetCategoryList("dim-a", f, true)).items.Count);
            Assert.Equal("t-car", Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetResCategory("t-vehicle", f)).items.Single().id);
            long count = -1;
            // This callback takes a plain long, so -1 stands for not yet answered until a count
            // arrives.
            QUANONEXTagsRequest.GetResCategoryCount("", "t-vehicle", c => count = c);
            TestPlayer.RunUntil(() => count >= 0);
            Assert.Equal(1, count);
            Assert.Equal("t-car", Wait<TagCascades>(f => QUANONEXTagsRequest.GetTagCascades("t-vehicle", f)).Hierarchies[0].Children[0].TagId);

            // A negative fifth argument, an empty id and an unknown tag each come back with
            // bSuccess false.
            var negative = Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetCategoryList("dim-a", f, false, null, -1));
            Assert.False(negative.bSuccess);
            Assert.False(Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetResCategory("", f)).bSuccess);
            Assert.False(Wait<QueryTagsResponse>(f => QUANONEXTagsRequest.GetResCategory("t-unknown", f)).bSuccess);
        }
    }
}
