// Stand-in for the map SDK's VectorExtensions (Mapbox.Unity.Utilities): placing transforms on the
// map's ground plane (x east, z north, y = 0) from latitude/longitude and back.
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
    public static class VectorExtensions
    {
        public static Vector3 ToVector3xz(this Vector2d v)
        {
            return new Vector3((float)v.x, 0, (float)v.y);
        }

        public static Vector2d ToVector2d(this Vector3 v)
        {
            return new Vector2d(v.x, v.z);
        }

        // Puts the transform at the world position of latLon for a map centred on refPoint
        // (Mercator metres) with scale world units per metre; y becomes 0.
        public static void MoveToGeocoordinate(this Transform t, double lat, double lon, Vector2d refPoint, float scale = 1)
        {
            t.position = Conversions.GeoToWorldPosition(lat, lon, refPoint, scale).ToVector3xz();
        }

        public static void MoveToGeocoordinate(this Transform t, Vector2d latLon, Vector2d refPoint, float scale = 1)
        {
            t.MoveToGeocoordinate(latLon.x, latLon.y, refPoint, scale);
        }

        // The latitude/longitude of the transform's position: the inverse of MoveToGeocoordinate.
        public static Vector2d GetGeoPosition(this Transform t, Vector2d refPoint, float scale = 1)
        {
            return t.position.GetGeoPosition(refPoint, scale);
        }

        public static Vector2d GetGeoPosition(this Vector3 position, Vector2d refPoint, float scale = 1)
        {
            return Conversions.MetersToLatLon(refPoint + position.ToVector2d() / scale);
        }
    }
}
