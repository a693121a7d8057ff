// Stand-in for the map SDK's option and layer types (Mapbox.Unity.Map) that the SDK interfaces in
// src/Mapbox name (ITileProvider, ILayer); no layers are built here, so they hold nothing.
namespace Mapbox.Unity.Map
{
    public interface ITileProviderOptions
    {
    }

    public class LayerProperties
    {
    }

    public enum MapLayerType
    {
        Imagery,
        Elevation,
        Vector
    }
}
