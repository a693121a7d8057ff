// Stand-in for the map SDK's RectD (Mapbox.Utils): a rectangle in Mercator metres, as
// Conversions.TileBounds gives it (Size.y is negative there: tiles count down from the north).
namespace Mapbox.Utils
{
    public struct RectD
    {
        public RectD(Vector2d min, Vector2d size)
        {
            Min = min;
            Size = size;
        }

        public Vector2d Min { get; }

        public Vector2d Size { get; }

        public Vector2d Center
        {
            get { return new Vector2d(Min.x + Size.x / 2, Min.y + Size.y / 2); }
        }
    }
}
