/*
 * Abstracts the device location service: the user-enabled flag, status and last reading with
 * position, altitude, accuracies and timestamp, plus Start with meter-based accuracy and update
 * distance, and Stop.
 */
using Mapbox.Unity.Location;

namespace Mapbox.Unity.Location
{
	using UnityEngine;

	public interface IMapboxLocationInfo
	{
		float latitude { get; }
		float longitude { get; }
		float altitude { get; }
		float horizontalAccuracy { get; }
		float verticalAccuracy { get; }
		double timestamp { get; }
	}

	public interface IMapboxLocationService
	{
		bool isEnabledByUser { get; }
		LocationServiceStatus status { get; }
		IMapboxLocationInfo lastData { get; }

		void Start(float desiredAccuracyInMeters, float updateDistanceInMeters);
		void Stop();
	}
}
