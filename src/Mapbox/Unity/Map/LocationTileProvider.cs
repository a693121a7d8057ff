/*
 * Loads map tiles in a rectangle around the map centre and recentres the map on location updates.
 * OnInitialized adds the first block of tiles and subscribes to the location provider. After that,
 * every _updateInterval seconds, Update adds the block again if the centre tile has changed.
 * Location events move the map centre, and the next Update turns that move into new tiles.
 */
namespace Mapbox.Unity.Map
{
    using UnityEngine;
    using Mapbox.Unity.Location;
    using Mapbox.Unity.MeshGeneration.Factories;
    using Mapbox.Unity.MeshGeneration.Data;
    using Mapbox.Unity.Map;
    using Mapbox.Unity;
    using Mapbox.Map;
    using Mapbox.Unity.Utilities;

	public class LocationTileProvider : AbstractTileProvider {
		public GameObject ActiveOnAwake;
		[SerializeField]
		private AbstractMap _map;

		[SerializeField]
		Vector4 _range;

		[SerializeField]
		private float _updateInterval;

		/// <summary>
		/// Set in OnInitialized. A zero or negative interval turns off refreshing in Update.
		/// </summary>
		private bool _shouldUpdate;
		private float _elapsedTime;
		private UnwrappedTileId _lastCenterTile;

		bool _init;
		private void Awake() {
			if (ActiveOnAwake != null) {
				ActiveOnAwake.gameObject.SetActive(true);
			}
		}

		private void Update() {
			if (!_map.enabled) {
				return;
			}

			if (!_shouldUpdate) {
				return;
			}

			_elapsedTime += Time.deltaTime;
			if (_elapsedTime >= _updateInterval) {
				_elapsedTime = 0;

				var currentCenterTile = TileCover.CoordinateToTileId(_map.CenterLatitudeLongitude, _map.AbsoluteZoom);
				// Tiles are re-added only when the centre tile differs in X, Y or Z (zoom).
				if (currentCenterTile.X != _lastCenterTile.X || currentCenterTile.Y != _lastCenterTile.Y || currentCenterTile.Z != _lastCenterTile.Z) {

					// With centre X at 100, _range.x at 2 and _range.z at 1, x runs from 98 to
					// 101. The int cast truncates a fractional lower bound.
					for (int x = (int) (currentCenterTile.X - _range.x); x <= currentCenterTile.X + _range.z; x++) {
						for (int y = (int) (currentCenterTile.Y - _range.y); y <= currentCenterTile.Y + _range.w; y++) {
							AddTile(new UnwrappedTileId(_map.AbsoluteZoom, x, y));
						}
					}

					_lastCenterTile = currentCenterTile;
				}
			}
		}

		public bool UseTransformLocationProvider;
		private ILocationProvider _locationProvider;
		/// <summary>
		/// On every read, the getter picks the transform or default provider from
		/// UseTransformLocationProvider. It overwrites _locationProvider without changing any
		/// subscription.
		/// </summary>
		private ILocationProvider LocationProvider {
			get {
				if (UseTransformLocationProvider) {
					_locationProvider = LocationProviderFactory.Instance.TransformLocationProvider;
				} else {
					_locationProvider = LocationProviderFactory.Instance.DefaultLocationProvider;
				}
				return _locationProvider;
			}

			set {
				if (_locationProvider != null) {
					_locationProvider.OnLocationUpdated -= LocationProvider_OnLocationUpdated;
				}
				_locationProvider = value;
				_locationProvider.OnLocationUpdated += LocationProvider_OnLocationUpdated;
			}
		}

		private void LocationProvider_OnLocationUpdated(Mapbox.Unity.Location.Location e) {
			_map.SetCenterLatitudeLongitude(e.LatitudeLongitude);
		}

		public override void OnInitialized () {
			// This must run before Update does anything, because _shouldUpdate starts false.
			_shouldUpdate = (_updateInterval > 0);

			var currentCenterTile = TileCover.CoordinateToTileId(_map.CenterLatitudeLongitude, _map.AbsoluteZoom);

			for (int x = (int) (currentCenterTile.X - _range.x); x <= currentCenterTile.X + _range.z; x++) {
				for (int y = (int) (currentCenterTile.Y - _range.y); y <= currentCenterTile.Y + _range.w; y++) {
					AddTile(new UnwrappedTileId(_map.AbsoluteZoom, x, y));
				}
			}
			_lastCenterTile = currentCenterTile;

			// The getter reassigns the provider without going through the setter, so this
			// subscribes directly, after dropping the subscription of an earlier run.
			if (_locationProvider != null) {
				_locationProvider.OnLocationUpdated -= LocationProvider_OnLocationUpdated;
			}
			LocationProvider.OnLocationUpdated += LocationProvider_OnLocationUpdated;
		}

		/// <summary>
		/// Unsubscribes from the last stored provider so its location events stop reaching this
		/// destroyed component.
		/// </summary>
		private void OnDestroy() {
			if (_locationProvider != null) {
				_locationProvider.OnLocationUpdated -= LocationProvider_OnLocationUpdated;
			}
		}
	}
}
