/*
 * Strategy that positions an AbstractMap when asked through SetUpPlacement.
 */
namespace Mapbox.Unity.Map
{
	using UnityEngine;

	public interface IMapPlacementStrategy
	{
		void SetUpPlacement(AbstractMap map);
	}
}
