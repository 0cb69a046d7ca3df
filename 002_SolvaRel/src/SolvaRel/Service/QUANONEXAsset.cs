/*
 * Describes one downloadable asset by its location, format, size, md5 and flag string, and matches
 * it against tag sets. The flag string is parsed into a Flags instance lazily and kept. An asset
 * is valid only when its flag is non-empty and its location passes IsCsUriValid. The public
 * matching methods return false for invalid assets, and MatchedDiffBy returns -1 for them.
 * Equality and hashing use the five descriptive fields only. Instances come from metadata through
 * the Create extension, which also keeps the metadata and its custom properties as JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using SolvaRel.Json;
using SolvaRel.Service.Asset;
using SolvaRel.Tag;

namespace SolvaRel.Service
{
    /// <summary>
    /// NDR资源。
    /// 资源的统称，包含图、表、视频、资源包、组件等等，所有下载的文件都必须转换为资源实例才能正常使用。
    /// <remarks>
    /// <para>应当视作只读，除非必要，不要修改其中的属性。如果非要修改，也要考虑属性的语意，修改 md5 和 format 将导致资<para/>
    /// 源校验失败，修改本地路径将导致无法获取正确的路径，修改文件名可能会导致文件缓存失效。</para>
    /// </remarks>
    /// </summary>
    public class QUANONEXAsset : IEquatable<QUANONEXAsset>
    {
        /// <summary>
        /// Parsed form of Flag, created on the first read of the Flags property.
        /// </summary>
        private Flags _flags;

        /// <summary>
        /// The flag string is passed as the name too, so Name always equals Flag for assets built
        /// this way.
        /// </summary>
        internal QUANONEXAsset(string location, string format, long size, string md5, string flag)
            : this(flag, location, format, size, md5, flag)
        {
        }

        private string _localLocation = string.Empty;
        /// <summary>
        /// Flags.Create throws for an empty string, so reading this property needs a non-empty
        /// Flag.
        /// </summary>
        private Flags Flags => _flags ?? (_flags = Flags.Create(Flag));

        private QUANONEXAsset(string name, string location, string format, long size, string md5, string flag)
        {
            Location = location;
            Format = format;
            Size = size;
            Md5 = md5;
            Flag = flag;
            Name = name;
        }

        /// <summary>
        /// 资源名称。详细的资源名称可以通过 <see cref="Flag"/> 和 <see cref="Format"/> 的字符串连接得出。
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 资源格式。一般是该资源文件的扩展名。
        /// </summary>
        /// <example>
        /// fmt 值范围：{ png, mp4, apk, va, vc, asset, assetbundle, lua, ping, toluaBC, json }
        /// </example>
        public string Format { get; }

        /// <summary>
        /// 资源存储位置。资源在服务器端或 CDN 端的地址，不是下载完成后的本地路径。
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// 资源大小（字节）。
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// 资源 MD5 值。
        /// </summary>
        public string Md5 { get; }

        /// <summary>
        /// 资源键值。可以理解为资源的函数。
        /// </summary>
        public string Flag { get; }

        /// <summary>
        /// 扩展数据。
        /// </summary>
        /// <remarks>以 json 字符串格式存储。</remarks>
        public string ExtendedData { get; internal set; }

        /// <summary>
        /// <pr>资源是否有效。从服务器获取的数据在连接之前必须检查该属性是否为 true 。<pr/>
        /// <pr>当属性值为 false 时不保证其它的属性，此时任何对外的结果应当被视为未定义。</pr>
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Flag)) return false;
                if (!IsCsUriValid(Location)) return false;
                return true;
            }
        }

        /// <summary>
        /// 本地文件绝对路径。
        /// <remarks>
        /// <para>该值不是一个静态属性。任何时候读取都可能读取到目录不存在的情况。因此保存该<para/>
        /// 值时必须确保目录存在。</para>
        /// </remarks>
        /// </summary>
        public string FilePath { get; internal set; }

        public bool MatchedBy(Flags flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // IsValid runs first, so Flags is never parsed for an asset whose Flag is empty. The
            // argument's flags must all appear in this asset's flags; the asset may carry extra
            // flags.
            return IsValid && flags.Match(Flags);
        }

        internal int MatchedDiffBy(Flags flags)
        {
            // Returns -1 when the asset is invalid. Otherwise it returns MatchDiff on the
            // argument, which is also -1 on a mismatch, or the count of this asset's extra flags.
            if (!IsValid) return -1;
            return flags.MatchDiff(Flags);
        }

        internal bool MatchedBy(FlagsChain chain)
        {
            if (chain == null) throw new ArgumentNullException(nameof(chain));
            return IsValid && chain.Filter(Flags);
        }

        internal QUANONEXAssetMeta Meta { get; set; }

        internal string LocalLocation
        {
            get
            {
                // The computed name always contains a dot, so it is never empty and is worked out
                // only once.
                if (string.IsNullOrEmpty(_localLocation))
                    _localLocation = GetLocalLocation();
                return _localLocation;
            }
        }

        private static bool IsCsUriValid(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return false;
            // Rejects a uri whose last ".pkg" starts within its final five characters: for
            // "a/b.pkg" (length 7) the index is 3, and 3 >= 2. Since LastIndexOf gives -1 when
            // there is no match, uris of four characters or fewer are rejected too.
            if (uri.LastIndexOf(".pkg", StringComparison.Ordinal) >= uri.Length - 5) return false;
            if (uri.IndexOf("/quanonex/resource/temp", StringComparison.Ordinal) >= 0) return false;
            return true;
        }

        private string GetLocalLocation()
        {
            // The md5 is preferred as the file name. With md5 "abc" and format "png" this gives
            // "abc.png"; with no md5, the flag takes its place.
            return string.IsNullOrEmpty(Md5) ? $"{Flag}.{Format}" : $"{Md5}.{Format}";
        }

        public override string ToString()
        {
            return $"ti_md5:{Md5}\r\n" +
                   $"ti_format:{Format}\r\n" +
                   $"ti_size:{Size}\r\n" +
                   $"ti_storage:{Location}\r\n" +
                   $"ti_file_flag:{Flag}";
        }

        public bool Equals(QUANONEXAsset other)
        {
            // Throws on a null argument rather than returning false; Equals(object) filters null
            // before calling here.
            if (other == null) throw new ArgumentNullException(nameof(other));
            return Location == other.Location &&
                Format == other.Format &&
                Size == other.Size &&
                Md5 == other.Md5 &&
                Flag == other.Flag;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((QUANONEXAsset) obj);
        }

        public override int GetHashCode()
        {
            // Uses the same five fields as Equals; Name, ExtendedData, FilePath and Meta play no
            // part.
            unchecked
            {
                var hashCode = (Format != null ? Format.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                hashCode = (hashCode * 397) ^ (Md5 != null ? Md5.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Flag != null ? Flag.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    internal static class QUANONEXAssetMetaExtension
    {
        /// <summary>
        /// The custom properties are serialized to JSON for ExtendedData, and the metadata is kept
        /// in Meta.
        /// </summary>
        public static QUANONEXAsset Create(this QUANONEXAssetMeta meta)
        {
            if (meta == null) throw new ArgumentNullException(nameof(meta));
            return new QUANONEXAsset(
                meta.ti_storage, meta.Format, meta.ti_size, meta.ti_md5, meta.ti_file_flag
            )
            {
                ExtendedData = JsonUtility.ToJson(meta.custom_properties),
                Meta = meta,
            };
        }
    }
}
