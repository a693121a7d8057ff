/*
 * Switches a UI between two layouts by invoking one of two UnityEvents, and enabling always resets
 * it to the normal layout.
 */
using UnityEngine;
using UnityEngine.Events;
public class MultiViewUI : MonoBehaviour
{
    public UnityEvent SetupForNormal;
    public UnityEvent SetupForMultiRoom;
    private void OnEnable()
    {
        SetMultivew("Normal");
    }
    public void SetMultivew(string Value)
    {
        // A string other than these two invokes neither event.
        if (Value == "Normal")
        {
            SetupForNormal.Invoke();
        }
        if (Value == "MenuMultiRoomDungeon")
        {
            SetupForMultiRoom.Invoke();
        }
    }
}
