/*
 * Fills a territory preview with a name, group text, a flag sprite from Teams/ and optional
 * points, taken either from entity information or from a group's point entry. The map name and
 * points labels may be left unassigned, but the group label and the flag image must be assigned.
 */
using BattleLib.Protocol.Game;
using BattleLib.Protocol.RPC;
using UnityEngine;
using UnityEngine.UI;

public class UITerritoryPreview : MonoBehaviour {

    public Text UIMapName;
	public Text UIGroupName;
	public Image UIFlagImage;
	public Text UIPoints;
	
    public void Set(EntityInformationResponse Information)
    {
        // A null response is replaced by placeholder texts in white.
        if (Information == null)
            Information = new EntityInformationResponse() {Name = "Non disponibile", HexName = "#FFFFFF", Description= "Non disponibile", HexDescription = "#FFFFFF" };
        if(UIMapName!=null)
        {
            UIMapName.gameObject.SetActive(true);
            UIMapName.text = Information.Name;
            // An unparsable HexName keeps the label's current color.
            if (ColorUtility.TryParseHtmlString(Information.HexName, out var color))
                UIMapName.color = color;
        }
		
		UIGroupName.text = Information.Description;

        if (string.IsNullOrEmpty(Information.Picture))
        {
            UIFlagImage.gameObject.SetActive(false);

        }
        else
        {

            UIFlagImage.sprite = GameResources.Load<Sprite>("Teams/" + Information.Picture);
            UIFlagImage.gameObject.SetActive(true);

        }
		if(UIPoints!=null)
		{
			UIPoints.gameObject.SetActive(false);
		}


    }

    public void Set(TerritoryInformationResponse.TerritoryGroupPoints Information)
    {
        if (UIMapName != null)
        {
            // The map name label is shown, but its text is left unchanged.
            UIMapName.gameObject.SetActive(true);

        }

        // Information must not be null here, because unlike the other overload this one has no
        // null fallback.
        UIGroupName.text = Information.Name;

        if (string.IsNullOrEmpty(Information.Icon))
        {
            UIFlagImage.gameObject.SetActive(false);

        }
        else
        {

            UIFlagImage.sprite = GameResources.Load<Sprite>("Teams/" + Information.Icon);
            UIFlagImage.gameObject.SetActive(true);

        }
        if (UIPoints != null)
        {
            UIPoints.gameObject.SetActive(true);
            UIPoints.text = Information.Points+"";

        }


    }

}
