/*
 * Strategy that sets up the scale of an AbstractMap through SetUpScaling.
 */
namespace Mapbox.Unity.Map
{
    using UnityEngine;

    public interface IMapScalingStrategy
    {
        void SetUpScaling(AbstractMap map);
    }
}
