/*
 * The JSON form of a resource, converting to and from VelnoTix. After QUANONEXServiceRequest
 * parses a response into it, OnDeserialized turns the picture URLs stored in custom_properties
 * into extra ti_items entries. Each picture gets one entry per PictureSizeType value, stamped with
 * a version taken from update_time. Create builds the meta from a VelnoTix, and the Create
 * extension builds a VelnoTix back from the meta.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SolvaRel.Service.Asset;
using SolvaRel.Main;
using SolvaRel.Json;
using SolvaRel.Tag;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvaRel.Service
{
    [Serializable]
    internal class VelnoTixMeta:IResponseSerializeCallback
    {
        [JsonProperty("id")]
        public string id = string.Empty;

        [JsonProperty("update_time")]
        public string update_time = string.Empty;

        [JsonProperty("ti_items")]
        public List<QUANONEXAssetMeta> ti_items = new List<QUANONEXAssetMeta>();

        [JsonProperty("custom_properties")]
        public Hashtable custom_properties = new Hashtable();
        
        /// <summary>
        /// Returns the first thumbnail URL, or an empty string when the thumbnails entry is missing
        /// or holds no items.
        /// </summary>
        internal string GetThumbnailUri()
        {
            var urls = GetThumbnails();
            if (urls != null && urls.Count > 0) return urls[0];
            return  string.Empty;
        }

        internal static VelnoTixMeta Create(VelnoTix resource)
        {
            if (resource == null) throw new ArgumentNullException(nameof(resource));

            // custom_properties gets the resource's ExtendedData table itself rather than a copy,
            // so changes to one show in the other.
            var meta = new VelnoTixMeta
            {
                id = resource.Id.ToString(),
                update_time = resource.Version,
                custom_properties = resource.ExtendedData
            };
            
            foreach (var asset in resource.Assets)
                meta.ti_items.Add(QUANONEXAssetMeta.Create(asset));

            return meta;
        }

        /// <summary>
        /// Appends after the ti_items read from JSON: previews first, then thumbnails, GIF and
        /// rendered pictures. Each call appends again rather than replacing.
        /// </summary>
        public void OnDeserialized()
        {
            AddPreviewAssets();
            AddAssets(GetPictures(VelnoTixExtendedData.ThumbnailsKey), QUANONEXPicture.GetThumbName);
            AddAssets(GetPictures(VelnoTixExtendedData.GifPictureKey), QUANONEXPicture.GetGifPictureName);
            AddAssets(GetPictures(VelnoTixExtendedData.RenderedPictureKey), QUANONEXPicture.GetRenderedName);
        }

        private void AddPreviewAssets()
        {
            var preview = GetPreview();
            if(preview==null||preview.Count==0)return;
           foreach (var pair in preview)
           {
               var assetName = QUANONEXPicture.GetPreviewPictureName(pair.Key);
               AddPicture(assetName, pair.Value);
           }
        }

        /// <summary>
        /// The position in the list gives the asset name, so the second thumbnail is named by
        /// GetThumbName(1).
        /// </summary>
        private void AddAssets(IReadOnlyList<string> pictures,Func<int,string> getAssetName)
        {
            if (pictures == null || pictures.Count == 0) return;
            for (var i = 0; i < pictures.Count; i++)
            {
                var assetName = getAssetName(i);
                AddPicture(assetName, pictures[i]);
            }
        }

        /// <summary>
        /// A picture is offered in its own size and in each size that the file host scales it to,
        /// which the size flags (e.g. Flags.CreateThumb(0, PictureSizeType.Size160)) ask for.
        /// </summary>
        private void AddPicture(string assetName, string storage)
        {
            // A picture yields as many entries as PictureSizeType has values, so two thumbnails
            // with three sizes give six entries.
            foreach (PictureSizeType size in Enum.GetValues(typeof(PictureSizeType)))
                ti_items.Add(QUANONEXAssetMeta.CreatePicture(assetName, size, storage, GetVersion(update_time)));
        }

        private List<string> GetThumbnails()
        {
            return GetPictures(VelnoTixExtendedData.ThumbnailsKey);
        }

        private List<string> GetPictures(string key)
        {
            // Returns null when the key is missing or its value is not a JArray.
            if (!custom_properties.ContainsKey(key)) return null;
            var array = custom_properties[key] as JArray;
            return array?.ToObject<List<string>>();
        }
        
        internal IReadOnlyDictionary<string,string> GetPreview()
        {
            if (!custom_properties.ContainsKey(VelnoTixExtendedData.PreviewPictureKey))
            {
                return null;
            }
            var obj = custom_properties[VelnoTixExtendedData.PreviewPictureKey] as JObject;
            return obj?.ToObject<Dictionary<string, string>>();
        }

        /// <summary>
        /// 将时间字符串转换成1970年到现在的毫秒数
        /// </summary>
        /// <param name="version">Timestamp</param>
        public static string GetVersion(string version)
        {
            // Returns the milliseconds since 1970-01-01 as text, e.g. "1970-01-01T00:00:01Z"
            // becomes "1000"; text that DateTime.Parse cannot read comes back unchanged.
            try
            {
                var time = DateTime.Parse(version);
                return CalcTimeStamp(time);
            }
            catch (Exception)
            {                
                // 这种情况旧版本的本地缓存资源，maybe
                return version;
            }
        }
        private static string CalcTimeStamp(DateTime time)
        {
            DateTime TimeStampStartTime = DateTime.Parse("1970-01-01T00:00:00Z");

            var interval = time - TimeStampStartTime;
            // The cast drops any fraction of a millisecond.
            long milliseconds = (long)interval.TotalMilliseconds;//相差毫秒数

            return Convert.ToInt64(milliseconds).ToString();
        }
    }

    internal static class VelnoTixMetaExtension
    {
        internal static VelnoTix Create(this VelnoTixMeta meta)
        {
            if (meta == null) throw new ArgumentNullException(nameof(meta));

            // The id string is cast to VelnoTixId, ExtendedData shares the meta's Hashtable, and
            // CustomProperties gets that same table as JSON text. Each asset meta becomes an
            // asset, in order, without the name check that AddAsset does.
            var resource = new VelnoTix((VelnoTixId)meta.id)
                { Version = meta.update_time, ExtendedData = meta.custom_properties,CustomProperties = JsonUtility.ToJson(meta.custom_properties)};
            foreach (var assetMeta in meta.ti_items)
                resource.Assets.Add(assetMeta.Create());

            return resource;
        }
    }
}
