// Stand-in for the Unity Ads service (namespace UnityEngine.Advertisements): no ad is ever shown.
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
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
