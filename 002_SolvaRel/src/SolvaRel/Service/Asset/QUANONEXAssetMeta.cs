/*
 * Holds an asset's file metadata under its wire field names, and Format falls back on the storage
 * path's extension when ti_format is empty. Create reuses an asset's existing Meta, or else copies
 * the asset's md5, format, size, location and flag. CreatePicture builds the meta of a sized
 * picture from a name, storage path and version through the PictureSizeType helpers in
 * QUANONEXPicture.
 */
using System;
using Newtonsoft.Json;
using SolvaRel.Tag;

namespace SolvaRel.Service.Asset
{
    [Serializable]
    internal class QUANONEXAssetMeta : ICloneable
    {
        public string ti_md5 = string.Empty;

        public string ti_res_version = string.Empty;

        public string ti_format = string.Empty;

        public long ti_size;

        public string ti_storage = string.Empty;

        public string ti_file_flag = string.Empty;

        [JsonIgnore]
        public string Format
        {
            get
            {
                if (!string.IsNullOrEmpty(ti_format)) return ti_format;
                if (!System.IO.Path.HasExtension(ti_storage)) return string.Empty;
                // Substring drops the leading dot, then everything from '?' on is cut:
                // dir/cover.png?v=2 gives .png?v=2, then png.
                var ext = System.IO.Path.GetExtension(ti_storage).Substring(1);
                var index = ext.IndexOf('?');
                if (index != -1) ext = ext.Remove(index);
                return ext;
            }
        }

        public bool ti_is_source_file = true;

        public bool ti_printable = true;

        public string lc_ti_format = string.Empty;

        public object custom_properties;

        public override string ToString()
        {
            return "ti_md5:" + ti_md5 + "\r\n"
                   + "ti_res_version:" + ti_res_version + "\r\n"
                   + "ti_format:" + ti_format + "\r\n"
                   + $"ti_size:{ti_size}\r\n"
                   + "ti_storage:" + ti_storage + "\r\n"
                   + "ti_file_flag:" + ti_file_flag + "\r\n"
                   + $"ti_is_source_file:{ti_is_source_file}\r\n"
                   + $"ti_printable:{ti_printable}\r\n"
                   + "lc_ti_format:" + lc_ti_format;
        }

        public object Clone()
        {
            // A shallow copy: custom_properties still refers to the same object as the original.
            return MemberwiseClone();
        }

        internal static QUANONEXAssetMeta Create(QUANONEXAsset asset)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            // Returns the asset's own Meta instance, not a copy, so changes to it show on the
            // asset.
            if (asset.Meta != null) return asset.Meta;

            return new QUANONEXAssetMeta
            {
                ti_md5 = asset.Md5,
                ti_format = asset.Format,
                ti_size = asset.Size,
                ti_storage = asset.Location,
                ti_file_flag = asset.Flag
            };
        }

        public static QUANONEXAssetMeta CreatePicture(string name, string storage, string version)
        {
            return CreatePicture(name, PictureSizeType.Default, storage, version);
        }

        public static QUANONEXAssetMeta CreatePicture(string name, PictureSizeType sizeType, string storage, string version)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(storage)) throw new ArgumentNullException(nameof(storage));
            if (string.IsNullOrEmpty(version)) throw new ArgumentNullException(nameof(version));

            // Example: name cover, Size240 and version 3 give ti_md5 cover_240_3 and add size=240
            // to the storage query. ti_size is fixed at 1024, and ti_format is left empty so
            // Format reads the storage extension.
            return new QUANONEXAssetMeta
            {
                ti_md5 = sizeType.GetPictureName(name, version),
                ti_storage = sizeType.GetPicStorage(storage),
                ti_file_flag = sizeType.GetPictureName(name),
                ti_size = 1024
            };
        }
    }
}
