/*
 * Groups a URL, a resource type and a logo or file request model.
 */
namespace GarreLor
{
    internal class ResParameter
    {
        public LogoModel logoModel;
        public DownloadModel fileModel;
        public string Url;
        public ResType resType;
    }
}
