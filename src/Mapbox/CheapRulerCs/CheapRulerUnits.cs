using Mapbox.Unity.Utilities;
using Mapbox.Utils;

namespace Mapbox.CheapRulerCs
{
	/// <summary>
	/// Different type of units available to measure stuff
	/// </summary>
	public enum CheapRulerUnits
	{
		/// <summary>
		/// Kilometres
		/// </summary>
		Kilometers,
		/// <summary>
		/// Miles
		/// </summary>
		Miles,
		/// <summary>
		/// Nautical miles
		/// </summary>
		NauticalMiles,
		/// <summary>
		/// Metres
		/// </summary>
		Meters,
		/// <summary>
		/// Yards
		/// </summary>
		Yards,
		/// <summary>
		/// Feet
		/// </summary>
		Feet,
		/// <summary>
		/// Inches
		/// </summary>
		Inches
	}

}
