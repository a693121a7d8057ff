// Stand-in for the map SDK's CacheItem (Mapbox.Platform.Cache), named by the SDK's ICache in
// src/Mapbox; no tiles are fetched or cached here, so it holds nothing.
namespace Mapbox.Platform.Cache
{
    public class CacheItem
    {
    }
}
