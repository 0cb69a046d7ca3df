/*
 * Maps an ImageSize value to a query-string fragment of the form "&size=N" so it can be appended
 * to a request URL. Any value outside the ten listed cases yields an empty string.
 */
namespace GarreLor
{
    public class ImageSizeModel
    {
        /// <summary>
        /// Each fragment begins with "&amp;", so it only forms a valid query when it is appended
        /// after a URL that already has a query part.
        /// </summary>
        public const string IMAGE_SIZE_80 = "&size=80";
        public const string IMAGE_SIZE_120 = "&size=120";
        public const string IMAGE_SIZE_160 = "&size=160";
        public const string IMAGE_SIZE_240 = "&size=240";
        public const string IMAGE_SIZE_320 = "&size=320";
        public const string IMAGE_SIZE_480 = "&size=480";
        public const string IMAGE_SIZE_640 = "&size=640";
        public const string IMAGE_SIZE_960 = "&size=960";
        public const string IMAGE_SIZE_1080 = "&size=1080";
        public const string IMAGE_SIZE_1200 = "&size=1200";
        /// <summary>
        /// Returns the matching constant, e.g. ImageSize.Size240 gives "&amp;size=240".
        /// ImageSize.None and any other unlisted value fall to the default and return "", so a
        /// caller can append the result without checking it and no size parameter is added.
        /// </summary>
        public static string GetImageSize(ImageSize size)
        {
            switch (size)
            {
                case ImageSize.Size80:
                    return IMAGE_SIZE_80;
                case ImageSize.Size120:
                    return IMAGE_SIZE_120;
                case ImageSize.Size160:
                    return IMAGE_SIZE_160;
                case ImageSize.Size240:
                    return IMAGE_SIZE_240;
                case ImageSize.Size320:
                    return IMAGE_SIZE_320;
                case ImageSize.Size480:
                    return IMAGE_SIZE_480;
                case ImageSize.Size640:
                    return IMAGE_SIZE_640;
                case ImageSize.Size960:
                    return IMAGE_SIZE_960;
                case ImageSize.Size1080:
                    return IMAGE_SIZE_1080;
                case ImageSize.Size1200:
                    return IMAGE_SIZE_1200;
                default:
                    return "";
            }
        }
    }
}
