/*
 * Fills one hall-of-fame row from strings that are already formatted: the name, the level with a
 * prefix, the points, an optional profile picture and an optional extra field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonHallOfFameEntry : MonoBehaviour
{
    public UnityEngine.UI.Text UIName;
    public UnityEngine.UI.Text UILevel;
    public UnityEngine.UI.Text UIPoints;
    public UnityEngine.UI.Text UIPole;
    public UIRemoteImage UIRemoteImage;
    void Start()
    {
    }

    void Update()
    {

    }

    internal void Set(string Name, string Level, string Points, string ProfilePicUrl, string Pole = null)
    {
        UIName.text = Name;
        UILevel.text = "Livello " + Level;
        UIPoints.text = Points;
        if (this.UIRemoteImage != null)
            this.UIRemoteImage.SetImage(ProfilePicUrl);
        // Pole is written only when both the value and its label exist; otherwise the label keeps
        // whatever text it had before.
        if ( Pole != null && UIPole != null )
        {
            UIPole.text = Pole;
        }
    }
}
