/*
 * Shows a request to rename a creature and sends the player's answer together with the new name.
 * Set(string) selects fetch mode: UpdateData loads the session by reference id, and UpdateUI
 * checks it and takes its invite. Set(InviteGroup) selects invite mode, which shows the given
 * invite with no fetch. In both modes the message and sprite come from the player's recipient
 * payload. The answer coroutine sends the chosen state and name, then closes the menu if the
 * server completed the invite, or keeps it open for another try.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleClient.Remote;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;
using BattleLib.Protocol.Invite;
using Newtonsoft.Json;
using Mapbox.Unity.Utilities;

public class InviteChangeNameController : BasicController
{

    public Text UIMessage;

    public Image UIImage;

    public Transform Buttons;
    ServerResponseHolder<InviteSession> LastServerResponse;

    /// <summary>
    /// The invite that is shown and answered. Set(InviteGroup) sets it directly; in fetch mode
    /// UpdateUI sets it from a valid fetched session.
    /// </summary>
    InviteGroup Invite;
    string InviteRefId;
    /// <summary>
    /// Chooses the data source for ClearUI, UpdateData and UpdateUI: true shows Invite as given,
    /// false fetches by InviteRefId.
    /// </summary>
    bool openedFromInvited = false;

    public void Set(string RefInviteId)
    {
        InviteRefId = RefInviteId;
        this.openedFromInvited = false;
    }

    public void Set(InviteGroup MyInvite)
    {
        this.openedFromInvited = true;
        this.Invite = MyInvite;
    }

    public override void SetDataForUI(string data)
    {
        // Builds a new holder that has only Data set, so UpdateUI checks this session and not an
        // earlier fetch.
        LastServerResponse = new ServerResponseHolder<InviteSession>() { Data = JsonConvert.DeserializeObject<InviteSession>(data) };
        StartCoroutine(UpdateUI());
    }


    protected override void ClearUI()
    {
        // The name field is always cleared. In invite mode the invite's message and sprite appear
        // at once; in fetch mode they are blanked until UpdateUI fills them.
        NewName.text = string.Empty;
        if (!openedFromInvited)
        {
            UIMessage.text = string.Empty;
            UIImage.color = new Color(0, 0, 0, 0);
            Buttons.gameObject.SetActive(false);
        }
        else
        {
            if (Invite != null)
            {
                // The sprite path is the fixed folder plus the index, for example SpriteIndex 25
                // gives "Sprites/Big/25".
                var msg = Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().GetPayload<InviteChangeMonsterName>();
                UIMessage.text = msg.Message.Trim();
                UIImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + msg.SpriteIndex);
                UIImage.color = Color.white;
                Buttons.gameObject.SetActive(true);
            }
            else
            {
                UIMessage.text = string.Empty;
                UIImage.color = new Color(0, 0, 0, 0);
                Buttons.gameObject.SetActive(false);
            }
        }
    }

    protected override IEnumerator UpdateData()
    {
        // Only fetch mode contacts the server; invite mode already holds its data.
        if (!openedFromInvited)
        {
            LoadingPanel.SetVisible(true);
            var response = new ServerResponseHolder<InviteSession>();
            yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);
            LastServerResponse = response;
        }
    }

    public void SendResponseToInvite(bool accepted)
    {
        StartCoroutine(SendResponseToInviteCoroutine(accepted));
    }

    private IEnumerator SendResponseToInviteCoroutine(bool accepted)
    {
        LoadingPanel.SetVisible(true);
        // Opened by reference id, Invite is set only once the fetched session has been shown.
        if (Invite == null)
        {
            SetMessage("Non posso effettaure questa operazione adesso");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }


        var newState = (accepted) ? InviteGroup.Recipient.InviteState.Accepted : InviteGroup.Recipient.InviteState.Declined;
        var newNameText = string.Empty;
        if (accepted)
        {
            SetMessage("Attendere\nSto rinominando...\n\nCi vorrà solo un momento!");
            // Prepending string.Empty turns a null text into "" before Trim, so a null name or one
            // made only of spaces counts as empty and is rejected.
            newNameText = (string.Empty + this.NewName.text).Trim();
            if (newNameText.Length == 0)
            {
                SetMessage("Devi inserire un nome valido!");
                yield return new WaitForSeconds(3);
                LoadingPanel.SetVisible(false);
                yield break;
            }
        }
        else
        {
            // Declining still sends a payload, with an empty name.
            newNameText = string.Empty;
            SetMessage("Attendere...\n\nCi vorrà solo un momento!");
        }
        var holder = new ServerResponseHolder<InviteGroup>();
        // The state and the name payload travel in one request.
        yield return ServerScript.Server.SendResponseToInvite(Invite.Id, new InviteUpdateStatusRequest() { State = newState, Payload = new InviteChangeMonsterName() { NewName = newNameText } }, holder);


        if (holder.IsError())
        {
            SetMessage("Non riesco ad ottenere una risposta dal server, riprova!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }


        var MyInvite = holder.Data.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();
        // A completed invite ends the screen after 3 seconds. An accepted one with an empty name
        // (the declined path) gets the message about keeping the original name, and a refused one
        // says renaming is no longer possible. An invite that is not completed is taken to mean
        // the name was rejected, and the screen stays open for another try.
        if (holder.Data.IsCompleted)
        {
            if (MyInvite.State == InviteGroup.Recipient.InviteState.CompletedAccepted)
            {
                if (string.IsNullOrEmpty(newNameText))
                {
                    SetMessage("Va bene, verrà chiamato con il suo nome originale!");
                }
                else
                {
                    SetMessage("Fatto! Il tuo Pokémon adesso verrà chiamato con il suo nuovo nome:\n\n" + newNameText + string.Empty);
                }
            }
            else if (MyInvite.State == InviteGroup.Recipient.InviteState.CompletedRefused)
            {
                SetMessage("Non puoi più rinominare questo Pokémon adesso!");
            }

            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);

            MenuToggler.Hide();
        }
        else
        {
            SetMessage("Il nome inserito non è valido!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
        }
    }

    protected override IEnumerator UpdateUI()
    {
        // Opened by reference id, the fetched session is checked for errors and validity, then
        // its invite is the one shown and answered.
        if (!openedFromInvited && this.LastServerResponse != null)
        {

            if (LastServerResponse.IsError())
            {
                SetMessage("Si è verificato un errore.");
                yield return new WaitForSeconds(4f);
                LoadingPanel.SetVisible(false);
                MenuToggler.SetVisible(false);
                yield break;
            }

            var Room = LastServerResponse.Data;
            if (!Room.IsValid)
            {
                SetMessage("Non puoi accedere a queste informazioni!");
                yield return new WaitForSeconds(3f);
                LoadingPanel.SetVisible(false);
                yield break;
            }
            Invite = Room.Invite;
        }
        // In invite mode this shows the given invite without a fetch. With no invite, a message
        // shows for 4 seconds and the menu closes.
        if (Invite != null)
        {
            var msg = Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().GetPayload<InviteChangeMonsterName>();
            UIMessage.text = msg.Message.Trim();
            UIImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + msg.SpriteIndex);
            UIImage.color = Color.white;
            Buttons.gameObject.SetActive(true);
        }
        else
        {
            SetMessage("Non puoi accedere a queste informazioni!");
            yield return new WaitForSeconds(4f);
            LoadingPanel.SetVisible(false);
            MenuToggler.SetVisible(false);
            yield break;
        }
        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// Its text becomes the new name when the player accepts; ClearUI empties it.
    /// </summary>
    public InputField NewName;
}
