/*
 * Shows a trainer's name and picture in the history list. It remembers the picture URL so the
 * picture is loaded again each time the object is re-enabled, because disabling clears it.
 */
using BattleLib.Protocol.UserIdentity;
using UnityEngine;
using UnityEngine.UI;

public class UIHistoryTrainer : MonoBehaviour
{
    public UnityEngine.UI.Text UIName;
    public UIRemoteImage UIImage;
    string lastProfileUrl;
    public void Set(string Name, string ProfileUrl)
    {
        UIName.text = Name;
        lastProfileUrl = ProfileUrl;
        UIImage.SetImage(ProfileUrl);
    }

    void OnEnable()
    {
        if (lastProfileUrl != null)
            UIImage.SetImage(lastProfileUrl);
    }

    void OnDisable()
    {
        this.UIImage.Clear();
    }
}
