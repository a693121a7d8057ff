using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows a rewarded ad and hands its outcome to OnAdResult(ShowResult) on this same object.
/// </summary>
public class AdController : MonoBehaviour
{
    public string PlacementId = "rewardedVideo";

    public void ShowRewardedAd()
    {
        Advertisement.Show(PlacementId, new ShowOptions { resultCallback = HandleShowResult });
    }

    private void HandleShowResult(ShowResult result)
    {
        Debug.Log("[AD] " + PlacementId + ": " + result);
        SendMessage("OnAdResult", result);
    }
}
