/*
 * Read-only view of a map: center in Mercator and latitude/longitude, zoom levels, scale, root
 * transform and tile size, an initialization event, and conversion between world positions and
 * geographic coordinates.
 */
using System;
using Mapbox.Unity.Map;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Map
{
	public interface IMapReadable
	{
		Vector2d CenterMercator { get; }
		float WorldRelativeScale { get; }

		Vector2d CenterLatitudeLongitude { get; }

		float Zoom { get; }
		int InitialZoom { get; }
		int AbsoluteZoom { get; }

		Transform Root { get; }

        event Action OnInitialized;

        float UnityTileSize { get; }

		Vector2d WorldToGeoPosition(Vector3 realworldPoint);
		Vector3 GeoToWorldPosition(Vector2d latitudeLongitude, bool queryHeight = true);
	}
}
