// Stand-in for the map SDK's UnwrappedTileId (Mapbox.Map): a tile of the slippy-map grid whose X
// may lie outside [0, 2^Z) (the map wraps around); a value type, used as a dictionary key.
using System;

namespace Mapbox.Map
{
    public struct UnwrappedTileId : IEquatable<UnwrappedTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public static bool operator ==(UnwrappedTileId a, UnwrappedTileId b)
        {
            return a.Z == b.Z && a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(UnwrappedTileId a, UnwrappedTileId b)
        {
            return !(a == b);
        }

        public bool Equals(UnwrappedTileId other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is UnwrappedTileId t && Equals(t);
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
