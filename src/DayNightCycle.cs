using System;
using UnityEngine;

/// <summary>
/// The time of day on the map, from the clock.
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    /// <summary>
    /// The fraction of the day gone: 0.25 is 6:00, 0.5 noon, 0.75 18:00.
    /// </summary>
    public float GetCurrentTime()
    {
        return (float)DateTime.Now.TimeOfDay.TotalDays;
    }
}
