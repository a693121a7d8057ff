/*
 * Tile provider that reports tiles added, removed and repositioned through events; Initialize
 * binds it to a map and SetOptions configures it.
 */
using Mapbox.Map;
using System;
using Mapbox.Unity;
using UnityEngine;
using Mapbox.Unity.Map;

namespace Mapbox.Unity.Map
{
    public interface ITileProvider
    {
        event Action<UnwrappedTileId> OnTileAdded;
        event Action<UnwrappedTileId> OnTileRemoved;
        event Action<UnwrappedTileId> OnTileRepositioned;
        ITileProviderOptions Options { get; }

        void Initialize(IMap map);
        void SetOptions(ITileProviderOptions options);
    }
}
