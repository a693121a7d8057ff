// Stand-in for the map SDK's HttpRequestType (Mapbox.Unity.Utilities), named by the SDK's
// IAsyncRequest in src/Mapbox; nothing here makes map requests.
namespace Mapbox.Unity.Utilities
{
    public enum HttpRequestType
    {
        Get,
        Head
    }
}
