// Stand-in for the map SDK's AbstractMap (Mapbox.Unity.Map): the map component. Initialize fixes
// the world origin (CenterMercator: the Mercator centre of the tile holding the start position at
// the start zoom) and the scale (WorldRelativeScale: world units per Mercator metre, a tile being
// UnityTileSize units wide), then initialises its tile provider. Tiles are not drawn (renderer:
// plain).
using System;
using Mapbox.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Map
{
    public class AbstractMap : MonoBehaviour, IMap
    {
        // The tile provider to initialise; when unset, the one on the map's own object.
        public AbstractTileProvider TileProvider;

        [SerializeField]
        private float _unityTileSize = 100;

        private Vector2d _centerLatitudeLongitude;
        private Vector2d _centerMercator;
        private float _worldRelativeScale;
        private float _zoom;
        private int _initialZoom;

        public event Action OnInitialized = delegate { };

        public Vector2d CenterMercator
        {
            get { return _centerMercator; }
        }

        public float WorldRelativeScale
        {
            get { return _worldRelativeScale; }
        }

        public Vector2d CenterLatitudeLongitude
        {
            get { return _centerLatitudeLongitude; }
        }

        public float Zoom
        {
            get { return _zoom; }
        }

        public int InitialZoom
        {
            get { return _initialZoom; }
        }

        public int AbsoluteZoom
        {
            get { return (int)Math.Floor(_zoom); }
        }

        public Transform Root
        {
            get { return transform; }
        }

        public float UnityTileSize
        {
            get { return _unityTileSize; }
        }

        public virtual void Initialize(Vector2d latLon, int zoom)
        {
            _initialZoom = zoom;
            _zoom = zoom;
            _centerLatitudeLongitude = latLon;

            RectD referenceTileRect = Conversions.TileBounds(TileCover.CoordinateToTileId(latLon, AbsoluteZoom));
            _centerMercator = referenceTileRect.Center;
            _worldRelativeScale = (float)(_unityTileSize / referenceTileRect.Size.x);

            if (TileProvider == null)
            {
                TileProvider = GetComponent<AbstractTileProvider>();
            }
            if (TileProvider != null)
            {
                TileProvider.Initialize(this);
            }
            OnInitialized();
        }

        // Only the centre changes: the world origin stays, so world positions already placed hold.
        public void SetCenterLatitudeLongitude(Vector2d centerLatitudeLongitude)
        {
            _centerLatitudeLongitude = centerLatitudeLongitude;
        }

        public void SetCenterMercator(Vector2d centerMercator)
        {
            _centerMercator = centerMercator;
        }

        public void SetZoom(float zoom)
        {
            _zoom = zoom;
        }

        public void SetWorldRelativeScale(float scale)
        {
            _worldRelativeScale = scale;
        }

        public Vector2d WorldToGeoPosition(Vector3 realworldPoint)
        {
            return realworldPoint.GetGeoPosition(_centerMercator, _worldRelativeScale);
        }

        public Vector3 GeoToWorldPosition(Vector2d latitudeLongitude, bool queryHeight = true)
        {
            return Conversions.GeoToWorldPosition(latitudeLongitude, _centerMercator, _worldRelativeScale).ToVector3xz();
        }
    }
}
