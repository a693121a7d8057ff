/*
 * Map that can be moved to a latitude/longitude and zoom, or reset.
 */
using Mapbox.Utils;

namespace Mapbox.Unity.Map
{
    public interface IUnifiedMap
    {
        void UpdateMap(Vector2d latLon, float zoom);
        void ResetMap();
    }
}
