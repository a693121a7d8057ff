// Stand-in for the map SDK's DeviceLocationProvider (Mapbox.Unity.Location): the phone's location.
// This machine has no location service (Unity's Input.location is off), so it reports the service
// as disabled, no fix (0, 0), and never raises an update.
using System;
using UnityEngine;

namespace Mapbox.Unity.Location
{
    public class DeviceLocationProvider : MonoBehaviour, ILocationProvider
    {
        public event Action<Location> OnLocationUpdated = delegate { };

        public Location CurrentLocation
        {
            get { return new Location { IsLocationServiceEnabled = false }; }
        }
    }
}
