/*
 * Shows a hospital entity's name, description and picture and lets the player ask for their team
 * to be cured. SetupUI fills the texts, image and colours from the base class's LastResponse.
 * TryCure sends an EntityRPC of type "Hospital" with no payload, and on any reply that is neither
 * an error nor null it opens the CureDialogOk dialogue.
 */
using System.Collections.Generic;
using BattleClient.Remote;
using UnityEngine.UI;


public class HospitalPreviewPanel : GenericEntityPreviewPanel
{
    public UIRemoteImage UIRemoteImage;

    public TalkDialogue CureDialogOk;

    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    /// <summary>
    /// Disables the image and hides the buttons; SetupUI turns the image back on but doesn't show
    /// the buttons.
    /// </summary>
    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;

        UIRemoteImage.enabled = false;

        Buttons.gameObject.SetActive(false);
    }

    public void TryCure()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(CureCoroutine());
    }

    System.Collections.IEnumerator CureCoroutine()
    {
        LoadingPanel.SetVisible(true);

        SetMessage("Bene, ci vorrà solo un attimo!");

        var holder = new ServerResponseHolder<List<string>>();
        // The returned list's contents are never read; only whether a reply arrived matters.
        yield return ServerScript.Server.EntityRPC<List<string>>("Hospital", EntityId, null, holder);

        var results = holder.Data;

        // On failure the loading panel stays open and shows the error text, because only the
        // success branch hides it.
        if (holder.IsError() || results == null)
        {
            SetMessage("Si è verificato un errore, riprova.");
            PlayError();
        }
        else
        {
            LoadingPanel.SetVisible(false);
            PlaySuccess();
            TalkSystem.Open(CureDialogOk);
        }
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;

        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);
    }
}
