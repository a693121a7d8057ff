// Stand-in for the map SDK's CanonicalTileId (Mapbox.Map): a tile of the slippy-map grid with its X
// wrapped into [0, 2^Z), a value type (a cache key).
using System;

namespace Mapbox.Map
{
    public struct CanonicalTileId : IEquatable<CanonicalTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public static bool operator ==(CanonicalTileId a, CanonicalTileId b)
        {
            return a.Z == b.Z && a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(CanonicalTileId a, CanonicalTileId b)
        {
            return !(a == b);
        }

        public bool Equals(CanonicalTileId other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is CanonicalTileId t && Equals(t);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Z, X, Y);
        }

        public override string ToString()
        {
            return Z + "/" + X + "/" + Y;
        }
    }
}
