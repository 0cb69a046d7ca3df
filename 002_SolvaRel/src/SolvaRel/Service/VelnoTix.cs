/*
 * Holds one resource: its id, its version, a list of assets and a Hashtable of extra properties.
 * The extra properties come from the resource's custom properties. Assets can be found by exact
 * name, by a Flags value through QUANONEXAssetMatcher, or by a FlagsChain that tries several Flags
 * in turn. The extra data is read as Newtonsoft JArray and JObject values, from which the
 * dependency ids and the preview map are built. VelnoTixExtendedData names those keys and gives
 * their JSON shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Service.Asset;
using SolvaRel.Main;
using SolvaRel.Tag;
using Newtonsoft.Json.Linq;

namespace SolvaRel.Service
{
    public class VelnoTix
    {
        /// <summary>
        /// Creates a resource whose id is newly generated by VelnoTixId.New.
        /// </summary>
        public VelnoTix()
        {
            Id = VelnoTixId.New();
        }

        public VelnoTix(VelnoTixId id)
        {
            Id = id;
        }

        internal Hashtable ExtendedData { get; set; } = new Hashtable();
        internal List<QUANONEXAsset> Assets { get; } = new List<QUANONEXAsset>();

        /// <summary>
        /// 资源全局唯一ID，在此资源库中。如果资源跨库引用。需要带上库name。
        /// 与tag类似。id也带上库的前缀。
        /// </summary>
        public VelnoTixId Id { get; }

        /// <summary>
        /// 缩略图，若无返回null。
        /// </summary>
        public QUANONEXAsset Thumbnail => GetAsset(Flags.CreateThumb(0));

        /// <summary>
        /// 默认旋转图集。
        /// </summary>
        public IReadOnlyList<QUANONEXAsset> TiItems => Assets;
        /// <summary>
        /// Set to the JSON text of the custom properties when a resource is built from
        /// VelnoTixMeta, while ExtendedData holds the same data as parsed values.
        /// </summary>
        public string CustomProperties { internal set; get; }

        /// <summary>
        /// 资源版本。
        /// </summary>
        public string Version { get; internal set; } = string.Empty;

        /// <summary>
        /// 添加素材资源。
        /// </summary>
        /// <param name="asset">素材。</param>
        public void AddAsset(QUANONEXAsset asset)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));

            // An asset with the same Name replaces the old one in place and keeps its position, so
            // AddAsset never adds a second asset with a name already present; any other asset goes
            // to the end.
            for (var i = 0; i < Assets.Count; i++)
            {
                if (Assets[i].Name == asset.Name)
                {
                    Assets[i] = asset;
                    return;
                }
            }

            Assets.Add(asset);
        }

        /// <summary>
        /// 获取资源。
        /// </summary>
        /// <param name="name">资源名。</param>
        public QUANONEXAsset GetAsset(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            // Returns null when no asset has that exact name, and the first match when several
            // share it.
            return Assets.FirstOrDefault(asset => asset.Name == name);
        }

        public QUANONEXAsset GetAsset(Flags flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));

            return QUANONEXAssetMatcher.Get(Assets, flags);
        }

        internal QUANONEXAsset GetAsset(FlagsChain chain)
        {
            if (chain == null) throw new ArgumentNullException(nameof(chain));

            // Flags are tried in the order the chain yields them, and the first one that matches
            // an asset wins; the result is null if none match.
            foreach (var flags in chain.GetFlags())
            {
                var asset = GetAsset(flags);
                if (asset != null) return asset;
            }

            return null;
        }

        public IEnumerable<QUANONEXAsset> GetAllAssets()
        {
            // Unlike TiItems, which exposes every asset, this skips assets whose IsValid is false.
            return Assets.Where(asset => asset.IsValid);
        }

        public IReadOnlyList<string> GetDirectDependencies()
        {
            List<string> result = null;
            if (ExtendedData == null)
            {
                return null;
            }

            // Without a dependent_resource_ids entry the result is null, even when DDResource is
            // present.
            if (!ExtendedData.ContainsKey("dependent_resource_ids"))
            {
                return result;
            }

            List<string> dependentResourceIds = null;
            if (ExtendedData.ContainsKey("dependent_resource_ids"))
            {
                var array = ExtendedData["dependent_resource_ids"] as JArray;
                dependentResourceIds = array.ToObject<List<string>>();
            }

            List<string> dDResource = null;
            if (ExtendedData.ContainsKey("DDResource"))
            {
                var array = ExtendedData["DDResource"] as JArray;
                dDResource = array.ToObject<List<string>>();
            }

            // Builds a new list with the dependent_resource_ids first and the DDResource ids after
            // them, keeping duplicates; e.g. ["a","b"] and ["b"] give ["a","b","b"].
            result = new List<string>();
            if (dependentResourceIds != null)
            {
                for (var i = 0; i < dependentResourceIds.Count; i++)
                {
                    result.Add(dependentResourceIds[i]);
                }
            }

            if (dDResource != null)
            {
                for (var i = 0; i < dDResource.Count; i++)
                {
                    result.Add(dDResource[i]);
                }
            }

            return result;
        }

        internal IReadOnlyDictionary<string, string> GetPreview()
        {
            Dictionary<string, string> result = null;
            if (ExtendedData == null)
            {
                return result;
            }

            // The preview entry becomes a plain string-to-string dictionary; the result is null
            // when ExtendedData or the key is missing.
            if (ExtendedData.ContainsKey(VelnoTixExtendedData.PreviewPictureKey))
            {
                var obj = ExtendedData[VelnoTixExtendedData.PreviewPictureKey] as JObject;
                result = obj.ToObject<Dictionary<string, string>>();
            }

            return result;
        }
    }


    /// <summary>
    /// Gives the key names of the custom properties and a typed JSON shape for them; VelnoTix and
    /// VelnoTixMeta look entries up by these constants.
    /// </summary>
    internal class VelnoTixExtendedData
    {
        public const string ThumbnailsKey = "thumbnails";
        public const string GifPictureKey = "gif_picture";
        public const string RenderedPictureKey = "rendered_picture";
        public const string PreviewPictureKey = "preview";

        /// <summary>
        /// 缩略图。
        /// </summary>
        [Newtonsoft.Json.JsonProperty("thumbnails")]
        public List<string> Thumbnails;

        /// <summary>
        /// 预览图
        /// </summary>
        [Newtonsoft.Json.JsonProperty("preview")]
        public Dictionary<string, string> Previews;

        /// <summary>
        /// 直接依赖ID集合
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dependent_resource_ids")]
        public List<string> DirectDependencies;
        
        /// <summary>
        /// 对外接口使用
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DDResource")]
        public List<string> OtherDependencies;
    }
}
