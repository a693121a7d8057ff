/*
 * Keeps the local player's map marker, user plate and light in step with the signed-in identity.
 * Start caches the lights and marker, hides the plate while there is no identity, and raises
 * OnPlayerReady if an identity already exists. Update then applies the identity to the marker and
 * plate again every frame.
 */
using BattleClient;
using Mapbox.Unity.Utilities;
using UnityEngine;

[RequireComponent(typeof(EntityMarker))]
public class MyPlayerMarker : MonoBehaviour
{
    private EntityMarker Marker;
    public UIUserPlate UserPlate;
    private Light PlayerLight;
    private Light SunLight;

    public static event System.Action OnPlayerReady;
    void Start()
    {
        PlayerLight = GetComponentInChildren<Light>();
        // The scene needs an object tagged Sun that carries a Light.
        SunLight = GameObject.FindGameObjectWithTag("Sun").GetComponent<Light>();
        Marker = GetComponent<EntityMarker>();
        if (UserPlate == null)
            UserPlate = FindObjectOfType<UIUserPlate>();
        if (ServerScript.Identity == null && UserPlate != null)
            UserPlate.gameObject.SetActive(false);
        // Raised only from Start, and only if an identity already exists at that moment.
        if (ServerScript.Identity != null && OnPlayerReady != null)
            OnPlayerReady();
    }
    private void OnEnable()
    {
        // The clouds follow this marker each time it becomes enabled.
        GameObject cloud = GameObject.Find("Clouds");
        if (cloud != null)
            cloud.GetComponent<BindLocation>().Target = transform;
    }
    private void Update()
    {

        if (ServerScript.Identity != null)
        {
            Marker.SetEntity(ServerScript.Identity, null, System.DateTime.MaxValue);
            if (UserPlate != null)
            {
                UserPlate.gameObject.SetActive(true);
                UserPlate.SetProfile(ServerScript.Identity.Level, ServerScript.Identity.ProfilePic);
            }
        }

        if (PlayerLight != null && SunLight != null)
        {
            // The player light mirrors the sun: a sun intensity of 0.3 gives 0.7, so the light
            // brightens as the sun dims.
            PlayerLight.intensity = 1.0f - SunLight.intensity;
        }
    }
}
