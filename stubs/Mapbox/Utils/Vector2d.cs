// Stand-in for the map SDK's Vector2d (Mapbox.Utils): a pair of doubles. As a geographic position
// x is the latitude and y the longitude; as a Mercator position x is easting, y northing (metres).
using System;
using System.Globalization;

namespace Mapbox.Utils
{
    public struct Vector2d : IEquatable<Vector2d>
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.x + b.x, a.y + b.y);
        }

        public static Vector2d operator -(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.x - b.x, a.y - b.y);
        }

        public static Vector2d operator /(Vector2d a, double d)
        {
            return new Vector2d(a.x / d, a.y / d);
        }

        public static bool operator ==(Vector2d a, Vector2d b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2d a, Vector2d b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2d other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2d v && Equals(v);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "{0:F5},{1:F5}", x, y);
        }
    }
}
