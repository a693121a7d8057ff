/*
 * Write side of a map: sets the center in Mercator or latitude/longitude, the zoom and the
 * world-relative scale.
 */
using Mapbox.Unity.Map;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Map
{
	public interface IMapWritable
	{
        void SetCenterMercator(Vector2d centerMercator);
        void SetCenterLatitudeLongitude(Vector2d centerLatitudeLongitude);
        void SetZoom(float zoom);
        void SetWorldRelativeScale(float scale);
	}
}
