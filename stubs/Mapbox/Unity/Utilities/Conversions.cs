// Stand-in for the map SDK's Conversions (Mapbox.Unity.Utilities): the Web-Mercator math between
// latitude/longitude, Mercator metres, tiles and world positions. Positions given as Vector2d
// latitude/longitude have x = latitude, y = longitude.
using System;
using Mapbox.Map;
using Mapbox.Utils;

namespace Mapbox.Unity.Utilities
{
    public static class Conversions
    {
        private const int TileSize = 256;
        private const double EarthRadius = 6378137;
        private const double InitialResolution = 2 * Math.PI * EarthRadius / TileSize;
        private const double OriginShift = Math.PI * EarthRadius;

        // Mercator metres of a latitude/longitude: mx = lon * OriginShift / 180,
        // my = ln(tan((90 + lat) * pi / 360)) / (pi / 180) * OriginShift / 180.
        public static Vector2d LatLonToMeters(double lat, double lon)
        {
            double mx = lon * OriginShift / 180;
            double my = Math.Log(Math.Tan((90 + lat) * Math.PI / 360)) / (Math.PI / 180);
            my = my * OriginShift / 180;
            return new Vector2d(mx, my);
        }

        // The latitude/longitude (x = lat, y = lon) of a Mercator position in metres.
        public static Vector2d MetersToLatLon(Vector2d meters)
        {
            double lon = meters.x / OriginShift * 180;
            double lat = meters.y / OriginShift * 180;
            lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(lat * Math.PI / 180)) - Math.PI / 2);
            return new Vector2d(lat, lon);
        }

        // The world position (x, z as a Vector2d) of a latitude/longitude: its Mercator metres less
        // the reference point (the map's centre), times the scale (world units per metre).
        public static Vector2d GeoToWorldPosition(double lat, double lon, Vector2d refPoint, float scale = 1)
        {
            Vector2d meters = LatLonToMeters(lat, lon);
            return new Vector2d((meters.x - refPoint.x) * scale, (meters.y - refPoint.y) * scale);
        }

        public static Vector2d GeoToWorldPosition(Vector2d latLon, Vector2d refPoint, float scale = 1)
        {
            return GeoToWorldPosition(latLon.x, latLon.y, refPoint, scale);
        }

        // Metres per pixel at a zoom (tiles of 256 pixels).
        public static double Resolution(int zoom)
        {
            return InitialResolution / Math.Pow(2, zoom);
        }

        // Mercator metres of a pixel position at a zoom (pixels count from the north-west corner).
        public static Vector2d PixelsToMeters(Vector2d pixels, int zoom)
        {
            double res = Resolution(zoom);
            return new Vector2d(pixels.x * res - OriginShift, -(pixels.y * res - OriginShift));
        }

        // The tile's rectangle in Mercator metres, from its north-west corner (Size.y < 0).
        public static RectD TileBounds(UnwrappedTileId tile)
        {
            Vector2d min = PixelsToMeters(new Vector2d(tile.X * TileSize, tile.Y * TileSize), tile.Z);
            Vector2d max = PixelsToMeters(new Vector2d((tile.X + 1) * TileSize, (tile.Y + 1) * TileSize), tile.Z);
            return new RectD(min, max - min);
        }
    }
}
