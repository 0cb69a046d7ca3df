/*
 * Extension helpers that derive size-specific picture names, storage addresses and tag flags from
 * a PictureSizeType. GetSize turns a size into its pixel text, empty for Default. That text feeds
 * both the size=N query that GetPicStorage appends and the name_size_version form of
 * GetPictureName. The flag variants instead add the string form of the size's GetFlag result. The
 * lower region builds pic-prefixed names for thumbnails, gifs, rendered and preview pictures and
 * wraps them in Flags.
 */
using SolvaRel.Tag;

namespace SolvaRel.Service.Asset
{
    internal static class QUANONEXPicture
    {
        public static string GetPicStorage(this PictureSizeType sizeType, string storage)
        {
            if (sizeType == PictureSizeType.Default) return storage;
            // Splits at the last '?', so the query part keeps its '?' and is empty when there is
            // none.
            var (pic, query) = SplitStorage(storage);
            // A storage whose query already contains the text size= anywhere is returned
            // unchanged, so the size is never added twice.
            if (query.Contains("size=")) return storage;
            // With Size320, p.jpg becomes p.jpg?size=320 and p.jpg?w=1 becomes p.jpg?w=1&size=320.
            // A null or empty storage yields just ?size=320.
            if (string.IsNullOrEmpty(query)) return pic + "?size=" + GetSize(sizeType);
            return pic + query + "&size=" + GetSize(sizeType);
        }

        private static (string, string) SplitStorage(string storage)
        {
            if (string.IsNullOrEmpty(storage)) return (string.Empty, string.Empty);
            var index = storage.LastIndexOf('?');
            if (index == -1) return (storage, string.Empty);
            var pic = storage.Substring(0, index);
            var query = storage.Substring(index, storage.Length - index);
            return (pic, query);
        }


        public static string GetPictureName(this PictureSizeType sizeType, string name)
        {
            var flag = sizeType.GetFlag();
            // A null flag leaves the name as it is; otherwise the flag's string form follows an
            // underscore.
            return flag == null ? name : $"{name}_{flag}";
        }

        public static string GetPictureName(this PictureSizeType sizeType, string name, string version)
        {
            var size = GetSize(sizeType);

            // Default has empty size text, so name cover with version 3 gives cover_3, while
            // Size80 gives cover_80_3.
            return string.IsNullOrEmpty(size) ? name + "_" + version : name + "_" + size + "_" + version;
        }

        private static string GetSize(this PictureSizeType sizeType)
        {
            switch (sizeType)
            {
                case PictureSizeType.Default:
                    return string.Empty;
                case PictureSizeType.Size80:
                    return "80";
                case PictureSizeType.Size120:
                    return "120";
                case PictureSizeType.Size160:
                    return "160";
                case PictureSizeType.Size240:
                    return "240";
                case PictureSizeType.Size320:
                    return "320";
                case PictureSizeType.Size480:
                    return "480";
                case PictureSizeType.Size640:
                    return "640";
                case PictureSizeType.Size960:
                    return "960";
                case PictureSizeType.Size1080:
                    return "1080";
                case PictureSizeType.Size1200:
                    return "1200";
                case PictureSizeType.Size1350:
                    return "1350";
                default:
                    // Throws for any value not listed. The versioned GetPictureName passes that
                    // exception on, and so does GetPicStorage unless it returns early.
                    throw new System.ArgumentOutOfRangeException(nameof(sizeType), sizeType, null);
            }
        }

        #region 具体的picture flag

        public static Flags CreateSpecifyThumb(int id, PictureSizeType size)
        {
            return Create(GetThumbName(id), size.GetFlag());
        }

        public static Flags CreateSpecifyGifPicture(int id, PictureSizeType size)
        {
            return Create(GetGifPictureName(id), size.GetFlag());
        }

        public static Flags CreateSpecifyRenderedPicture(int id, PictureSizeType size)
        {
            return Create(GetRenderedName(id), size.GetFlag());
        }

        public static Flags CreateSpecifyPreviewPicture(string key, PictureSizeType size)
        {
            // Only the preview variant checks its input: a null or empty key throws, while the
            // id-based variants accept any int.
            if (string.IsNullOrEmpty(key)) throw new System.ArgumentNullException(nameof(key));
            return Create(GetPreviewPictureName(key), size.GetFlag());
        }

        private static Flags Create(string flags, Flag flag)
        {
            // Same suffix rule as GetPictureName: flags_flag when a flag exists, the bare name
            // when GetFlag gave null.
            return FlagsFactory.Create(flag == null ? flags : $"{flags}_{flag}");
        }

        /// <summary>
        /// 图片
        /// </summary>
        public static Flag CreatePicture()
        {
            return Flag.Create("pic");
        }

        /// <summary>
        /// 缩略图扩展
        /// </summary>
        /// <param name="id">缩略图 id</param>
        public static string GetThumbName(int id = 0)
        {
            // Joins the string forms of the pic and thumb flags and the id with underscores; the
            // id defaults to 0.
            return $"{CreatePicture()}_{Flag.Create("thumb")}_{id}";
        }

        /// <summary>
        /// gif 扩展
        /// </summary>
        /// <param name="id">gif id</param>
        public static string GetGifPictureName(int id = 0)
        {
            return $"{CreatePicture()}_{Flag.Create("gif")}_{id}";
        }

        /// <summary>
        /// 渲染图扩展
        /// </summary>
        /// <param name="id">blender 渲染 job id</param>
        public static string GetRenderedName(int id = 0)
        {
            return $"{CreatePicture()}_{Flag.Create("rendered")}_{id}";
        }

        /// <summary>
        ///     预览图扩展
        /// </summary>
        public static string GetPreviewPictureName(string name)
        {
            return $"{CreatePicture()}_{Flag.Create("preview")}_{name}";
        }

        #endregion
    }
}
