// Stand-in for the map SDK's TileCover (Mapbox.Map): which slippy-map tile holds a point.
using System;
using Mapbox.Utils;

namespace Mapbox.Map
{
    public static class TileCover
    {
        // The tile at zoom z holding latLon (x = latitude, y = longitude):
        // X = floor((lon + 180) / 360 * 2^z), Y = floor((1 - ln(tan(lat) + sec(lat)) / pi) / 2 * 2^z).
        public static UnwrappedTileId CoordinateToTileId(Vector2d latLon, int zoom)
        {
            double lat = latLon.x * Math.PI / 180.0;
            double n = Math.Pow(2.0, zoom);
            int x = (int)Math.Floor((latLon.y + 180.0) / 360.0 * n);
            int y = (int)Math.Floor((1.0 - Math.Log(Math.Tan(lat) + 1.0 / Math.Cos(lat)) / Math.PI) / 2.0 * n);
            return new UnwrappedTileId(zoom, x, y);
        }
    }
}
