// Stand-in for the HTTP client library (not the real one): the HTTP methods that the code sends.
namespace HTTPModule
{
    public enum HTTPMethods
    {
        Get,
        Post
    }
}
