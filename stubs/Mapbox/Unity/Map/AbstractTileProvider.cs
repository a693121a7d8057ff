// Stand-in for the map SDK's AbstractTileProvider (Mapbox.Unity.Map): the base of the tile
// providers (src's LocationTileProvider), which decide which tiles the map shows. It keeps the set
// of active tiles and raises the events; no tile is drawn here.
using System;
using System.Collections.Generic;
using Mapbox.Map;
using UnityEngine;

namespace Mapbox.Unity.Map
{
    public abstract class AbstractTileProvider : MonoBehaviour, ITileProvider
    {
        private readonly HashSet<UnwrappedTileId> activeTiles = new HashSet<UnwrappedTileId>();
        private ITileProviderOptions options;

        public event Action<UnwrappedTileId> OnTileAdded = delegate { };

        public event Action<UnwrappedTileId> OnTileRemoved = delegate { };

        public event Action<UnwrappedTileId> OnTileRepositioned = delegate { };

        public ITileProviderOptions Options
        {
            get { return options; }
        }

        // Called by the map when it initialises: forgets the tiles, then lets the provider add its own.
        public void Initialize(IMap map)
        {
            activeTiles.Clear();
            OnInitialized();
        }

        public virtual void OnInitialized()
        {
        }

        public virtual void SetOptions(ITileProviderOptions options)
        {
            this.options = options;
        }

        // A tile already active is left alone; a new one is recorded and announced.
        protected void AddTile(UnwrappedTileId tile)
        {
            if (!activeTiles.Add(tile))
            {
                return;
            }
            OnTileAdded(tile);
        }
    }
}
