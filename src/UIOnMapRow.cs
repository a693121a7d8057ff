/*
 * Fills a row of the on-map list with an icon, a name and an optional description. Hidden entries
 * show a black silhouette and "???" instead of their name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOnMapRow : MonoBehaviour
{
    public Image UIImage;
    public Text UIName;
    public Text UIDescription;

    public void SetRaw(string Image, string Name, string Description, bool IsHidden)
    {
        // The image is loaded from the path exactly as passed, with no folder prefix.
        this.UIImage.sprite = GameResources.Load<Sprite>(Image);
        if (IsHidden)
        {
            this.UIImage.color = Color.black;
            this.UIName.text = "???";
        }
        else
        {
            this.UIImage.color = Color.white;
            this.UIName.text = Name;
        }
        // The description is optional and set only when the row has that text.
        if (this.UIDescription != null)
        {
            this.UIDescription.text = Description;
        }
    }
}
