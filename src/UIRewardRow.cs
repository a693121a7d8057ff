/*
 * Shows one reward row with a colored description and an icon that is loaded when the row is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardRow : MonoBehaviour {
    public Text UIDescription;
    public UIRemoteImage UIRemoteImage;

    private string ImageToSet;
    
    public void Set(string Image,string Description,string Color)
    {
        this.ImageToSet = Image;
        UIDescription.text = Description;
        if(string.IsNullOrEmpty(Color))
        {
            UIDescription.color = new Color(1, 1, 1, 1);
        }
        else
        {
            // A # is prepended when missing; empty or unparsable colors give opaque white.
            if(ColorUtility.TryParseHtmlString(Color.StartsWith("#")?Color:"#"+Color,out var Target))
                UIDescription.color = Target;
            else
                UIDescription.color = new Color(1,1,1,1);
        }

        
    }


    private void OnEnable()
    {
        // The icon is loaded only here, so Set must run before the row is enabled. Values starting
        // with http are used as URLs, and others become a path under Sprites/Icons/Items.
        if (UIRemoteImage != null && !string.IsNullOrEmpty(this.ImageToSet))
        {
            UIRemoteImage.SetImage(ImageToSet.StartsWith("http")?ImageToSet:"Sprites/Icons/Items/"+Helper.GetFullPathWithoutExtension(ImageToSet));
        }
    }
}
