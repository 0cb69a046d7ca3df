// Stand-in for the asset-service API (QUANONEXHost) and the file host (CSHost), which can't be had here:
// an HTTP server on 127.0.0.1 over a data folder. Not the real service: sign-in is not rebuilt, so an API
// request needs an Authorization header (any value, else 401) and no more; container_id is taken and not
// checked, and a resource whose file names a tenant_id is found by id under that tenant alone. 404 for what
// the folder does not hold, 400 for a body or filter it can't read.
//
// Data folder:
//   resources/<id>.json  one resource: the ResourceInfoData fields (id, container_id, tags, status, is_publish,
//                        global_title, global_description, global_keywords, global_label, resource_type_code,
//                        update_time, ...) with ti_items and custom_properties (read as VelnoTixMeta), and an
//                        optional "versions": ["<id>", ...].
//   tags.json            {"dimensions": {"<tag_dimension_id>": {"en-US": "..", "zh-CN": ".."}}, "items": [TagInfo]};
//                        a top-level tag has parent_id "0".
//   files/<path>         served as /v0.1/static/<path>.
//
// Include parts (the include query or body field, comma-separated, e.g. TI,CP): a resource is sent with
// the fields of the parts asked for and all its fields that belong to no part. TI: ti_items, CP:
// custom_properties, TAG: tags, ST: status and is_publish, ACT: act, RC_CP: rc_custom_properties.
// $offset (default 0) and $limit (default 20) page a list; "count" is the number before paging.
//
// GET  /v1.0/{tenant}/resources/{id}/meta?container_id=&include=
//      -> the resource. An id "root^child" (a dependency) reads the child.
// POST /v1.0/{tenant}/resources/meta/search?container_id=&include=&container_strict=
//      body [{"resource_id": "<id>"}, ...] -> {"success": [resource...], "fail": [{"resource_id", "error"}]}
// GET  /v1.0/{tenant}/resources/{id}/versions?$offset=&$limit=&container_id=
//      -> {"count": n, "items": [{"id": "<id>"}]}, from the resource's "versions", else the resource alone.
// POST /v1.0/{tenant}/resources/search?container_id=
//      body {"offset": 0, "limit": 20, "include": "TI,CP,TAG,ST", "filter": "<expr>", "not_filter": "<expr>"}
//      -> {"count": n, "items": [ResourceInfoData]}, in id order: those that match filter (all when empty)
//      and not not_filter. An expression is "field op value" clauses joined by and/or, with parentheses;
//      ops eq ne like match lt le gt ge on a '...' value ('' escapes a quote), in nin on ('a','b').
//      A field is resource.<name> or resource_container.<name>, read from the resource's <name> (a list or
//      a per-language map matches when any of its values does); resource.words is the text of
//      global_title, global_description, global_keywords and global_label. like: substring or % wildcards;
//      match: any word of the value as a substring; both ignore case. lt..ge compare numbers, dates or text.
//      With an sdp-app-id header, the words of its match clauses are recorded for that app's suggestions.
// POST /v1.0/{tenant}/resources/keywords/suggestions?container_id=
//      body {"size": 15, "keyword": "..."} -> ["...", ...]: at most size strings containing keyword (ignoring
//      case): the words recorded for the sdp-app-id header's app, most searched first, then the titles,
//      keywords and labels of the resources.
// GET  /v1.0/{tenant}/tags?container_id=&tag_dimension_id=&parent_id=&$offset=&$limit=
//      -> QueryTagsResponse {"count", "empty", "items": [TagInfo]} in order_num order: the dimension's tags,
//      only those under parent_id when it is given ("0" for the top level).
// GET  /v1.0/{tenant}/tags/{tag_id}/children?container_id=&all=false&$offset=&$limit=
//      -> QueryTagsResponse: the tag's children, or with all=true all the tags below it.
// GET  /v1.0/{tenant}/tags/cascades?container_id=&tag_path=
//      -> TagCascades for the tree below the last tag of tag_path (tag ids joined by "/"; empty: the top):
//      hierarchies are its child tags grouped by dimension, each child with the hierarchies below it; every
//      ext has the tag_dimension_id and has_next_tag_path: the paths (tag_path/id) of those of its children
//      (on a child: of itself) that have children.
// GET, HEAD /v0.1/static/{path}[?ver=..&size=..] -> the file files/{path}, with Content-Length; a Range of
//      bytes=N- or bytes=N-M gives 206 with Content-Range. No Authorization needed. With chunked=1 the
//      answer is chunked and has no Content-Length, as a server that streams the file sends.
//
// Start: AssetServer <dataDir> <port> (port 0 picks a free one), or in-process: Server.Start(dataDir, port).
using System;
using System.Threading;

namespace AssetServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: AssetServer <dataDir> <port>");
                return 2;
            }

            using (var server = Server.Start(args[0], port))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine($"AssetServer on {server.BaseUri} serving {server.DataDir} (Ctrl+C stops it)");
                stop.Wait();
            }
            return 0;
        }
    }
}
