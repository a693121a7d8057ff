/*
 * Shows a market entity and opens its shop on request. SetupUI fills the texts, image and colours
 * and shows the buy buttons according to the "opened" key in JSONPayload. OpenBuy passes the
 * EntityId and the displayed name to ShopController and opens it.
 */
using System.Collections.Generic;
using BattleClient.Remote;
using Newtonsoft.Json;
using UnityEngine.UI;

public class MarketPreviewPanel : GenericEntityPreviewPanel
{
    public MenuShopController ShopController;
    
    public UIRemoteImage UIRemoteImage;

    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;

        UIRemoteImage.enabled = false;

        Buttons.gameObject.SetActive(false);
    }

    public void OpenBuy()
    {
        SystemAudio.Instance.PlayCursor();
        ShopController.EntityId = EntityId;
        // Takes the title from the name already on screen, so it is only right once SetupUI has
        // run.
        ShopController.UITitle.text = UIName.text;
        ShopController.Open();
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;

        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);

        // With an empty payload the market counts as open.
        var d = new Dictionary<string, string>()
        {
            {"opened", "true" }
        };
        if (!string.IsNullOrEmpty(LastResponse.Data.JSONPayload)) d = JsonConvert.DeserializeObject<Dictionary<string, string>>(LastResponse.Data.JSONPayload);
        var opened = string.Empty;
        // A payload without "opened" leaves the buttons hidden as ClearUI left them. Otherwise
        // bool.Parse decides, so {"opened":"false"} hides them; it accepts "true" or "false" in
        // any letter case and throws on other text.
        if (d.TryGetValue("opened", out opened))
        {
            Buttons.gameObject.SetActive(bool.Parse(opened));
        }
    }
}
