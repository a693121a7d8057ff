// Stand-in for the feedback/crash-report phone plug-in (HockeyAppAndroid): there is no feedback
// form here, so opening it only logs.
using UnityEngine;

public static class HockeyAppAndroid
{
    public static void ShowFeedbackForm()
    {
        Debug.Log("Feedback form requested (no feedback service here)");
    }
}
