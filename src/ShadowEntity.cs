/*
 * Switches an object between a day look and a night look based on the scene's DayNightCycle time.
 * At night the night object stays shown unless the player marker is within 20 units; in that case
 * the day object appears instead. The shown night object is turned toward the main camera.
 * CheckTap applies the same distance rule to refuse taps on objects still in darkness.
 */
using UnityEngine;

public class ShadowEntity : MonoBehaviour
{
    DayNightCycle DayNightCycle;
    public GameObject EnableOnDay;
    public GameObject EnableOnNight;

    public MyPlayerMarker MyPlayer;

    // Use this for initialization
    void Start()
    {
        DayNightCycle = FindObjectOfType<DayNightCycle>();
        MyPlayer = FindObjectOfType<MyPlayerMarker>();
    }

    // Update is called once per frame
    void Update()
    {
        if (DayNightCycle != null)
        {
            float CurrentTime = DayNightCycle.GetCurrentTime();
            string Timing = string.Empty;
            // Later checks overwrite earlier ones, so the last matching range wins. For example,
            // 0.1 stays "Notte" and calls OnNight, while 1.2 first becomes "Notte", then
            // "Mattino", and calls OnDay; every value other than "Notte" leads to OnDay.
            if (CurrentTime < 0.25f || CurrentTime > 1f)
            {
                Timing = "Notte";
            }
            if (CurrentTime > 0.25f)
            {
                Timing = "Mattino";
            }
            if (CurrentTime > 0.25f && CurrentTime < 0.5f)
            {
                Timing = "Giorno";
            }
            if (CurrentTime > 0.5f && CurrentTime < 0.75f)
            {
                Timing = "Pomeriggio";
            }
            if (CurrentTime > 0.75f && CurrentTime < 1f)
            {
                Timing = "Sera";
            }

            if (Timing == "Notte")
            {
                OnNight();
            }
            else
            {
                OnDay();
            }
        }
    }

    private float GetLightView()
    {
        // Fixed light radius in world units, shared by OnNight and CheckTap.
        return 20;
    }

    private void OnNight()
    {
        if (MyPlayer != null)
        {
            var Distance = Vector3.Distance(MyPlayer.transform.position, this.transform.position);
            if (Distance <= GetLightView())
            {
                EnableOnNight.gameObject.SetActive(false);
                EnableOnDay.gameObject.SetActive(true);
            }
            else
            {
                EnableOnNight.gameObject.SetActive(true);
                EnableOnDay.gameObject.SetActive(false);
            }
        }
        else
        {
            EnableOnNight.gameObject.SetActive(true);
            EnableOnDay.gameObject.SetActive(false);
        }

        if (EnableOnNight.gameObject.activeInHierarchy)
        {
            EnableOnNight.transform.LookAt(Camera.main.transform.position);
            // The extra turn around the up axis is applied after LookAt, so it is measured from
            // the camera-facing rotation.
            EnableOnNight.transform.Rotate(Vector3.up, 190);
        }
    }

    private void OnDay()
    {
        EnableOnNight.gameObject.SetActive(false);
        EnableOnDay.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false only when the night object is shown and the player is at least the light
    /// radius away; by day, or within range, taps go through.
    /// </summary>
    internal bool CheckTap()
    {
        if (EnableOnNight.gameObject.activeInHierarchy)
        {
            // Without a player, as in OnNight, the place counts as out of the light's range.
            var Distance = MyPlayer == null ? float.MaxValue : Vector3.Distance(MyPlayer.transform.position, this.transform.position);
            if (Distance >= GetLightView())
            {
                return false;
            }
        }
        return true;
    }
}
