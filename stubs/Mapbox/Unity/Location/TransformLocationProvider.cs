// Stand-in for the map SDK's TransformLocationProvider (Mapbox.Unity.Location): a location taken
// from a position in the world. Its position is its own transform's; each frame it turns that into a
// latitude/longitude with the map's CenterMercator and WorldRelativeScale and reports it when it
// changed.
using System;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Mapbox.Unity.Location
{
    public class TransformLocationProvider : MonoBehaviour, ILocationProvider
    {
        [SerializeField]
        private AbstractMap _map;

        private Location _currentLocation = new Location { IsLocationServiceEnabled = true };

        public event Action<Location> OnLocationUpdated = delegate { };

        public Location CurrentLocation
        {
            get { return _currentLocation; }
        }

        private void Update()
        {
            // Until the map has initialised there is no origin to measure from.
            if (_map == null || _map.WorldRelativeScale == 0)
            {
                return;
            }
            var latLon = transform.GetGeoPosition(_map.CenterMercator, _map.WorldRelativeScale);
            if (latLon == _currentLocation.LatitudeLongitude)
            {
                return;
            }
            _currentLocation.LatitudeLongitude = latLon;
            OnLocationUpdated(_currentLocation);
        }
    }
}
