/*
 * Request options for map matching, each value carrying its lowercase text form in a Description
 * attribute: annotation kinds, geometry encodings, overview detail and routing profile.
 */
using System.ComponentModel;

namespace Mapbox.MapMatching
{
	/// <summary>
	/// Power-of-two values let annotations combine with bitwise OR, so Duration | Speed is 5.
	/// </summary>
	[System.Flags]
	public enum Annotations
	{
		[Description("duration")]
		Duration = 1,
		[Description("distance")]
		Distance = 2,
		[Description("speed")]
		Speed = 4,
		[Description("congestion")]
		Congestion = 8
	}

	public enum Geometries
	{
		[Description("polyline")]
		Polyline,
		[Description("polyline6")]
		Polyline6,
		[Description("geojson")]
		GeoJson
	}

	public enum Overview
	{
		[Description("full")]
		Full,
		[Description("simplified")]
		Simplified,
		[Description("false")]
		None
	}

	public enum Profile
	{
		[Description("mapbox/driving")]
		MapboxDriving,
		[Description("mapbox/driving-traffic")]
		MapboxDrivingTraffic,
		[Description("mapbox/walking")]
		MapboxWalking,
		[Description("mapbox/cycling")]
		MapboxCycling
	}
}
