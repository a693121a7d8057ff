/*
 * Fills a party-switch button from a PartyElementDescriptor: icon, name, level, HP and experience
 * bars, and an optional coloured status panel. The descriptor is kept in PartyElement for whatever
 * handles the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonCambio : MonoBehaviour
{
    public PartyElementDescriptor PartyElement { get; private set; }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetElement(PartyElementDescriptor partyElementDescriptor)
    {
        PartyElement = partyElementDescriptor;
        // The icon is only loaded for a positive sprite index; otherwise the previous texture
        // stays on the button.
        if (partyElementDescriptor.SpriteIndex > 0)
        {
            this.transform.Find("Icon").GetComponent<RawImage>().texture = GameResources.Load<Texture>("Sprites/Icons/Monsters/" + partyElementDescriptor.SpriteIndex);
        }
        this.transform.Find("Text").GetComponent<Text>().text = partyElementDescriptor.DisplayName;
        this.transform.Find("Level").GetComponent<Text>().text = "Lv. " + partyElementDescriptor.Level;

        var HpBar = this.transform.Find("HpBar").GetComponent<BarController>();
        HpBar.Value = partyElementDescriptor.Hp;
        HpBar.Max = partyElementDescriptor.MaxHp;

        var ExpBar = this.transform.Find("ExpBar").GetComponent<BarController>();
        ExpBar.Value = partyElementDescriptor.Exp;
        ExpBar.Max = partyElementDescriptor.MaxExp;

        // The status panel is shown only when a background colour is supplied. The code prepends
        // "#", so a value such as "FF0000" is parsed as "#FF0000", and the status text is written
        // into the panel's child Text.
        if (!string.IsNullOrEmpty(partyElementDescriptor.StatusBackground))
        {
            Color newColor;
            ColorUtility.TryParseHtmlString("#" + partyElementDescriptor.StatusBackground, out newColor);
            this.transform.Find("StatusPanel").GetComponent<Image>().color = newColor;
            this.transform.Find("StatusPanel/Text").GetComponent<Text>().text = partyElementDescriptor.Status;
            this.transform.Find("StatusPanel").gameObject.SetActive(true);
        }
        else
        {
            // Hiding the panel here matters on a reused button, which may still show a status from
            // an earlier element.
            this.transform.Find("StatusPanel").gameObject.SetActive(false);
        }
    }
}
