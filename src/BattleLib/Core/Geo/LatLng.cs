/*
 * Mutable latitude and longitude pair in double precision.
 */
namespace BattleLib.Core.Geo
{
    public class LatLng
    {

        public LatLng()
        {
        }


        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
