// Stand-in for the map SDK's IMap (Mapbox.Unity.Map): a map that can be read and changed, as the
// tile providers get it (ITileProvider.Initialize in src/Mapbox).
namespace Mapbox.Unity.Map
{
    public interface IMap : IMapReadable, IMapWritable
    {
    }
}
