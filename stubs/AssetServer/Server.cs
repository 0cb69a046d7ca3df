// Stand-in for the asset-service API and the file host (see Program.cs for the endpoints): the HTTP
// listener on 127.0.0.1 and the handler of each path. Startable in-process: Server.Start(dataDir, port).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AssetServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Store _store;

        /// <summary>
        /// Words searched with an sdp-app-id header: app id, then word, then how often.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, int>> _keywords =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, int>>();

        public int Port { get; }

        public string DataDir => _store.Root;

        /// <summary>
        /// http://127.0.0.1:port/ , the value for both QUANONEXHost and CSHost.
        /// </summary>
        public Uri BaseUri => new Uri($"http://127.0.0.1:{Port}/");

        private Server(string dataDir, int port)
        {
            _store = new Store(Path.GetFullPath(dataDir));
            Port = port == 0 ? FreePort() : port;
            _listener.Prefixes.Add(BaseUri.ToString());
        }

        /// <summary>
        /// Starts serving dataDir on 127.0.0.1:port (0 picks a free port); Dispose stops it.
        /// </summary>
        public static Server Start(string dataDir, int port = 0)
        {
            var server = new Server(dataDir, port);
            server._listener.Start();
            Task.Run(server.AcceptLoop);
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                Route(context.Request, response);
            }
            catch (HttpError e)
            {
                WriteError(response, e.Status, e.Message);
            }
            catch (JsonException e)
            {
                WriteError(response, 400, e.Message);
            }
            catch (Exception e)
            {
                WriteError(response, 500, e.Message);
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private void Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            var rawUrl = request.RawUrl ?? "/";
            var queryStart = rawUrl.IndexOf('?');
            var path = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
            var query = ParseQuery(queryStart < 0 ? "" : rawUrl.Substring(queryStart + 1));
            // Empty segments are dropped, so a host written with a trailing "/" before "/v0.1/..." still
            // finds its file.
            var s = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var method = request.HttpMethod;

            if (s.Length > 2 && s[0] == "v0.1" && s[1] == "static" && (method == "GET" || method == "HEAD"))
            {
                ServeFile(request, response, string.Join("/", s.Skip(2)));
                return;
            }
            if (s.Length < 3 || s[0] != "v1.0") throw new HttpError(404, "no such path");
            if (string.IsNullOrEmpty(request.Headers["Authorization"]))
                throw new HttpError(401, "Authorization header required");

            var tenant = s[1];
            var r = s.Skip(2).ToArray();
            var include = query.TryGetValue("include", out var inc) ? inc : "";
            if (method == "GET" && r.Length == 3 && r[0] == "resources" && r[2] == "meta")
                WriteJson(response, Store.Include(Resource(tenant, r[1]) ?? throw NotHeld(r[1]), include));
            else if (method == "POST" && r.Length == 3 && r[0] == "resources" && r[1] == "meta" && r[2] == "search")
                WriteJson(response, BatchMeta(tenant, ReadBody(request), include));
            else if (method == "GET" && r.Length == 3 && r[0] == "resources" && r[2] == "versions")
                WriteJson(response, Versions(tenant, r[1], query));
            else if (method == "POST" && r.Length == 2 && r[0] == "resources" && r[1] == "search")
                WriteJson(response, Search(ReadBody(request), request.Headers["sdp-app-id"]));
            else if (method == "POST" && r.Length == 3 && r[0] == "resources" && r[1] == "keywords" && r[2] == "suggestions")
                WriteJson(response, Suggestions(ReadBody(request), request.Headers["sdp-app-id"]));
            else if (method == "GET" && r.Length == 1 && r[0] == "tags")
                WriteJson(response, TagList(query));
            else if (method == "GET" && r.Length == 2 && r[0] == "tags" && r[1] == "cascades")
                WriteJson(response, Cascades(tenant, query.TryGetValue("tag_path", out var tagPath) ? tagPath : ""));
            else if (method == "GET" && r.Length == 3 && r[0] == "tags" && r[2] == "children")
                WriteJson(response, ChildTags(r[1], query));
            else
                throw new HttpError(404, "no such path");
        }

        #region resources

        /// <summary>
        /// The resource with that id, if the tenant holds it: one whose file names a tenant_id belongs to
        /// that tenant alone.
        /// </summary>
        private JObject Resource(string tenant, string id)
        {
            var resource = _store.GetResource(id);
            return resource != null && ((string)resource["tenant_id"] ?? tenant) == tenant ? resource : null;
        }

        private JObject BatchMeta(string tenant, JToken body, string include)
        {
            var success = new JArray();
            var fail = new JArray();
            foreach (var item in body as JArray ?? throw new HttpError(400, "body must be a list"))
            {
                var id = (string)item["resource_id"] ?? "";
                var resource = Resource(tenant, id);
                if (resource != null)
                    success.Add(Store.Include(resource, include));
                else
                    fail.Add(new JObject { ["resource_id"] = id, ["error"] = "resource not found" });
            }
            return new JObject { ["success"] = success, ["fail"] = fail };
        }

        private JObject Versions(string tenant, string id, IDictionary<string, string> query)
        {
            var resource = Resource(tenant, id) ?? throw NotHeld(id);
            var versions = resource["versions"] is JArray list
                ? list.Select(v => (string)v).ToList()
                : new List<string> { (string)resource["id"] };
            return Page(versions.Select(v => new JObject { ["id"] = v }), query);
        }

        private class SearchBody
        {
            [JsonProperty("offset")] public int Offset;
            [JsonProperty("limit")] public int Limit = 20;
            [JsonProperty("include")] public string Include = "";
            [JsonProperty("filter")] public string Filter = "";
            [JsonProperty("not_filter")] public string NotFilter = "";
        }

        private JObject Search(JToken body, string appId)
        {
            var search = body.ToObject<SearchBody>() ?? new SearchBody();
            var filter = Filter.Parse(search.Filter);
            var notFilter = string.IsNullOrWhiteSpace(search.NotFilter) ? null : Filter.Parse(search.NotFilter);
            if (!string.IsNullOrEmpty(appId))
            {
                var words = _keywords.GetOrAdd(appId, _ => new ConcurrentDictionary<string, int>());
                foreach (var word in filter.Words)
                    words.AddOrUpdate(word, 1, (_, n) => n + 1);
            }

            var found = _store.GetResources()
                .Where(resource => filter.Matches(resource) && (notFilter == null || !notFilter.Matches(resource)))
                .ToList();
            var items = found.Skip(Math.Max(0, search.Offset)).Take(Math.Max(0, search.Limit))
                .Select(resource => Store.Include(resource, search.Include));
            return new JObject { ["count"] = found.Count, ["items"] = new JArray(items) };
        }

        private JArray Suggestions(JToken body, string appId)
        {
            var request = body as JObject ?? throw new HttpError(400, "body must be an object");
            var size = (int?)request["size"] ?? 0;
            var keyword = (string)request["keyword"] ?? "";
            var recorded = !string.IsNullOrEmpty(appId) && _keywords.TryGetValue(appId, out var words)
                ? words.OrderByDescending(pair => pair.Value).Select(pair => pair.Key)
                : Enumerable.Empty<string>();
            var texts = _store.GetResources().SelectMany(resource =>
                new[] { "global_title", "global_keywords", "global_label" }.SelectMany(name => Store.Texts(resource[name])));
            return new JArray(recorded.Concat(texts)
                .Where(text => text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(Math.Max(0, size)));
        }

        #endregion

        #region tags

        private JObject TagList(IDictionary<string, string> query)
        {
            query.TryGetValue("tag_dimension_id", out var dimension);
            query.TryGetValue("parent_id", out var parent);
            var tags = _store.GetTags().Where(tag =>
                (string.IsNullOrEmpty(dimension) || (string)tag["tag_dimension_id"] == dimension) &&
                (string.IsNullOrEmpty(parent) || Store.ParentOf(tag) == parent));
            return TagPage(tags, query);
        }

        private JObject ChildTags(string tagId, IDictionary<string, string> query)
        {
            var tags = _store.GetTags();
            if (tags.All(tag => (string)tag["id"] != tagId)) throw NotHeld(tagId);
            var all = query.TryGetValue("all", out var allText) && allText.Equals("true", StringComparison.OrdinalIgnoreCase);
            var found = new List<JObject>();
            var parents = new List<string> { tagId };
            // Breadth first: the direct children, then, with all, the tags below them.
            while (parents.Count > 0)
            {
                var children = tags.Where(tag => parents.Contains(Store.ParentOf(tag))).ToList();
                found.AddRange(children);
                parents = all ? children.Select(tag => (string)tag["id"]).ToList() : new List<string>();
            }
            return TagPage(found, query);
        }

        private JObject TagPage(IEnumerable<JObject> tags, IDictionary<string, string> query)
        {
            var page = Page(tags.OrderBy(tag => (int?)tag["order_num"] ?? 0), query);
            page["empty"] = ((JArray)page["items"]).Count == 0;
            return page;
        }

        private JObject Cascades(string tenant, string tagPath)
        {
            var tags = _store.GetTags();
            var dimensions = _store.GetDimensions();
            var path = tagPath.Trim('/');
            var node = path.Length == 0 ? "0" : path.Substring(path.LastIndexOf('/') + 1);
            var nodeTag = tags.FirstOrDefault(tag => (string)tag["id"] == node);
            if (node != "0" && nodeTag == null) throw NotHeld(node);

            List<JObject> ChildrenOf(string id) =>
                tags.Where(tag => Store.ParentOf(tag) == id).OrderBy(tag => (int?)tag["order_num"] ?? 0).ToList();
            string PathOf(string parentPath, JObject tag) =>
                parentPath.Length == 0 ? (string)tag["id"] : parentPath + "/" + (string)tag["id"];
            JObject Ext(string dimension, IEnumerable<JObject> children, string parentPath) => new JObject
            {
                ["tag_dimension_id"] = dimension,
                ["has_next_tag_path"] = new JArray(children.Where(tag => ChildrenOf((string)tag["id"]).Count > 0)
                    .Select(tag => PathOf(parentPath, tag))),
            };
            JArray Hierarchies(string id, string parentPath) => new JArray(ChildrenOf(id)
                .GroupBy(tag => (string)tag["tag_dimension_id"] ?? "")
                .Select(group => new JObject
                {
                    ["global_hierarchy_name"] = dimensions[group.Key]?.DeepClone(),
                    ["children"] = new JArray(group.Select(tag => new JObject
                    {
                        ["tag_id"] = tag["id"],
                        ["global_tag_name"] = tag["global_tag_name"]?.DeepClone(),
                        ["hierarchies"] = Hierarchies((string)tag["id"], PathOf(parentPath, tag)),
                        ["ext"] = Ext(group.Key, new[] { tag }, parentPath),
                    })),
                    ["ext"] = Ext(group.Key, group, parentPath),
                }));

            return new JObject
            {
                ["tenant_id"] = tenant,
                ["tag_path"] = tagPath,
                ["hierarchies"] = Hierarchies(node, path),
                ["ext"] = Ext((string)nodeTag?["tag_dimension_id"] ?? "", ChildrenOf(node), path),
            };
        }

        #endregion

        #region files

        private void ServeFile(HttpListenerRequest request, HttpListenerResponse response, string relPath)
        {
            var file = _store.GetFile(relPath) ?? throw NotHeld("/v0.1/static/" + relPath);
            var length = file.Length;
            long start = 0, end = length - 1;
            response.ContentType = ContentType(file.Extension);
            response.Headers["Accept-Ranges"] = "bytes";
            var range = request.Headers["Range"];
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes=") && length > 0)
            {
                var bounds = range.Substring(6).Split('-');
                if (!long.TryParse(bounds[0], out start) || start >= length)
                {
                    response.Headers["Content-Range"] = $"bytes */{length}";
                    throw new HttpError(416, "range not satisfiable");
                }
                // The end is inclusive; one past the file, as some callers send, is cut to the last byte.
                if (bounds.Length > 1 && long.TryParse(bounds[1], out var last) && last < end) end = last;
                response.StatusCode = 206;
                response.Headers["Content-Range"] = $"bytes {start}-{end}/{length}";
            }
            if (request.QueryString["chunked"] == "1")
                response.SendChunked = true;
            else
                response.ContentLength64 = Math.Max(0, end - start + 1);
            if (request.HttpMethod == "HEAD") return;
            using (var stream = file.OpenRead())
            {
                stream.Position = start;
                var buffer = new byte[81920];
                var left = end - start + 1;
                int read;
                while (left > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                {
                    response.OutputStream.Write(buffer, 0, read);
                    left -= read;
                }
            }
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".json": return "application/json";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }

        #endregion

        #region http helpers

        private sealed class HttpError : Exception
        {
            public readonly int Status;

            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private static HttpError NotHeld(string what) => new HttpError(404, "not found: " + what);

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                var key = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static JObject Page(IEnumerable<JToken> items, IDictionary<string, string> query)
        {
            var list = items.ToList();
            var offset = query.TryGetValue("$offset", out var o) && int.TryParse(o, out var ov) ? Math.Max(0, ov) : 0;
            var limit = query.TryGetValue("$limit", out var l) && int.TryParse(l, out var lv) ? Math.Max(0, lv) : 20;
            return new JObject { ["count"] = list.Count, ["items"] = new JArray(list.Skip(offset).Take(limit)) };
        }

        private static JToken ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var body = Store.Parse(reader.ReadToEnd());
                return body ?? throw new HttpError(400, "empty body");
            }
        }

        private static void WriteJson(HttpListenerResponse response, JToken json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteError(HttpListenerResponse response, int status, string message)
        {
            try
            {
                response.StatusCode = status;
                WriteJson(response, new JObject { ["code"] = status, ["message"] = message });
            }
            catch (Exception)
            {
                // The response was already under way; closing it is all that is left.
            }
        }

        #endregion
    }
}
