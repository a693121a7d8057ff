/*
 * Plain data for one probe point: position, start time and duration, speed, bearing, distance and
 * a quality flag.
 */
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.ProbeExtractorCs
{
	public struct Probe
	{
		public double Latitude;
		public double Longitude;
		public long StartTime;
		public long Duration;
		public double Speed;
		public double Bearing;
		public double Distance;
		public bool IsGood;
	}
}
