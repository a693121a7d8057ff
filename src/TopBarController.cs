/*
 * Colours the top bar's status icons every frame. The RTE line and the upload and download arrows
 * follow RTEStatus, whose values are set from outside through its public setters. The GPS icon
 * follows the location provider, which is fetched lazily from LocationProviderFactory unless one
 * has been assigned.
 */
using BattleLib.Remote;
using Mapbox.Unity.Location;
using UnityEngine;
using UnityEngine.UI;

public class TopBarController : MonoBehaviour
{

    public Text UIRTELine;
    public Image UIRTEUpload;
    public Image UIRTEDownload;
    public Image UIGPSState;
    public RTEStatusDefinition RTEStatus { get; private set; } = new RTEStatusDefinition();

    public class RTEStatusDefinition
    {
        public RTEClient.ConnectionEventEnum ConnectionValue { get; set; }
        public System.TimeSpan LastSent { get; set; }
        public System.TimeSpan LastInc { get; set; }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateRTEStatus();
        UpdateGPSState();
    }

    private ILocationProvider _locationProvider;
    public ILocationProvider LocationProvider
    {
        private get
        {
            // The default provider is cached after the first successful lookup; while the factory
            // is absent, the getter returns null.
            if (_locationProvider == null)
            {
                if (LocationProviderFactory.Instance != null)
                {
                    _locationProvider = LocationProviderFactory.Instance.DefaultLocationProvider;

                }
            }
            return _locationProvider;
        }

        set
        {
            _locationProvider = value;
            Debug.Log("LOCATION PROVIDER: " + _locationProvider);

        }
    }
    private void UpdateGPSState()
    {

        // Red means location services are off. Yellow means they are on but the position is still
        // at latitude and longitude zero, taken as no fix yet. Green means a position is known.
        if (LocationProvider.CurrentLocation.IsLocationServiceEnabled == false)
        {
            UIGPSState.color = Color.red;
        }
        else
        {
            if (LocationProvider.CurrentLocation.LatitudeLongitude.x == 0 &&
                LocationProvider.CurrentLocation.LatitudeLongitude.y == 0)
            {
                UIGPSState.color = Color.yellow;
            }
            else
            {
                UIGPSState.color = Color.green;
            }
        }
    }

    public void UpdateRTEStatus()
    {
        // Connected paints the arrows a fixed blue and returns early. Disconnected, Authenticated
        // and any other state go on to colour the arrows by recent traffic.
        switch (RTEStatus.ConnectionValue)
        {
            case RTEClient.ConnectionEventEnum.Disconnected:
                UIRTELine.color = Color.red;
                break;
            case RTEClient.ConnectionEventEnum.Connected:
                UIRTELine.color = Color.grey;
                UIRTEUpload.color = Color.blue;
                UIRTEDownload.color = Color.blue;
                return;
            case RTEClient.ConnectionEventEnum.Authenticated:
                UIRTELine.color = Color.white;
                break;
        }
        UIRTEUpload.color = GetColorFromTime(RTEStatus.LastSent, Color.green);
        UIRTEDownload.color = GetColorFromTime(RTEStatus.LastInc, Color.red);
    }

    /// <summary>
    /// MinValue marks no traffic yet and shows black; traffic within the last second shows
    /// activeColor, and older traffic shows grey. For example, a time of 23:59:59.5 read at
    /// 00:00:00.2 gives 0.7 seconds after the midnight adjustment, so the icon shows as active.
    /// </summary>
    private Color GetColorFromTime(System.TimeSpan time, Color activeColor)
    {
        if (time == System.TimeSpan.MinValue)
        {
            return Color.black;
        }
        // Both values are times of day, so across midnight a day is added to the difference.
        var elapsed = System.DateTime.Now.TimeOfDay - time;
        if (elapsed < System.TimeSpan.Zero)
        {
            elapsed += System.TimeSpan.FromDays(1);
        }
        if (elapsed <= System.TimeSpan.FromSeconds(1))
        {
            return activeColor;
        }
        else
        {
            return Color.gray;
        }
    }
}
