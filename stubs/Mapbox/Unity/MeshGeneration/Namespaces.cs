// Stand-in for the map SDK's mesh generation: tiles are not drawn here, so these namespaces, which
// src/Mapbox imports, hold nothing.
namespace Mapbox.Unity.MeshGeneration.Factories
{
}

namespace Mapbox.Unity.MeshGeneration.Data
{
}
