/*
 * Source of locations that exposes the latest one and raises an event on each update.
 */
using System;

namespace Mapbox.Unity.Location
{
	public interface ILocationProvider
	{
		event Action<Location> OnLocationUpdated;

		Location CurrentLocation { get; }
	}
}
