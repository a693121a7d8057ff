// Stand-in for the Unity Ads service (namespace UnityEngine.Advertisements): no ad is ever shown.
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public System.Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>
        /// No ad service here: the placement answers at once that no ad was shown.
        /// </summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            showOptions?.resultCallback?.Invoke(ShowResult.Failed);
        }
    }
}

// Stand-in for the Unity engine's event system: the scripts import the namespace and use none of
// its members.
namespace UnityEngine.EventSystems
{
    internal static class EventSystemNamespace
    {
    }
}
