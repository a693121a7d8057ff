/*
 * Tile provider for an IUnifiedMap that raises events as tiles are added or removed, after
 * Initialize binds the map.
 */
using Mapbox.Map;
using System;
using Mapbox.Unity;
using UnityEngine;
using Mapbox.Unity.Map;

namespace Mapbox.Unity.Map
{
    public interface IUnifiedTileProvider
    {
        event Action<Mapbox.Map.UnwrappedTileId> OnTileAdded;
        event Action<Mapbox.Map.UnwrappedTileId> OnTileRemoved;

        void Initialize(IUnifiedMap map);
    }
}
