// Stand-in for the map SDK's LocationProviderFactory (Mapbox.Unity.Location): the scene's one
// holder of the location providers, reached through Instance. DefaultLocationProvider is the
// device's (no location service here), TransformLocationProvider follows a transform.
using UnityEngine;

namespace Mapbox.Unity.Location
{
    public class LocationProviderFactory : MonoBehaviour
    {
        [SerializeField]
        private DeviceLocationProvider _deviceLocationProvider;

        [SerializeField]
        private TransformLocationProvider _transformLocationProvider;

        public static LocationProviderFactory Instance { get; private set; }

        public ILocationProvider DefaultLocationProvider
        {
            get { return _deviceLocationProvider; }
        }

        public ILocationProvider TransformLocationProvider
        {
            get { return _transformLocationProvider; }
        }

        // The first factory is the one; a later one is removed.
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // The providers are parts of the factory (children of its object, as in the SDK's
            // prefab) and run with it.
            foreach (MonoBehaviour provider in new MonoBehaviour[] { _deviceLocationProvider, _transformLocationProvider })
            {
                if (provider != null && provider.transform.IsChildOf(transform) && !provider.gameObject.activeSelf)
                {
                    provider.gameObject.SetActive(true);
                }
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
