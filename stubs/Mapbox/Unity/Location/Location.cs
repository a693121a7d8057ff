// Stand-in for the map SDK's Location (Mapbox.Unity.Location): one fix of a location provider.
// A LatitudeLongitude of (0, 0) means no fix yet.
using Mapbox.Utils;

namespace Mapbox.Unity.Location
{
    public struct Location
    {
        // x = latitude, y = longitude.
        public Vector2d LatitudeLongitude;

        public bool IsLocationServiceEnabled;
    }
}
