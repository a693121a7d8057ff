/*
 * Shows a one-to-one invite (a friend request or a battle challenge) fetched by reference id, lets
 * the local player accept or decline it while it is pending, and reacts once it is completed. Set
 * stores the reference id, UpdateData fetches the session into LastServerResponse, and UpdateUI
 * checks it, draws the other party's trainer, shows either the answer buttons or a status line,
 * and passes the invite to HandleResponse. Once the player's state is no longer pending, a polling
 * loop refetches every few seconds and redraws. Answers sent through SendResponseToInviteCoroutine
 * also end in HandleResponse, and lastHandled stops one invite state from being acted on twice.
 * Invite events pushed by the server trigger a refresh while the screen is enabled.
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

public class BattleInvite1VS1Preview : BasicController
{

    public Text UIName, UIMessage, UIWhatToDoNext;

    public Image UIImage;

    public Transform Buttons;
    /// <summary>
    /// Latest invite session. UpdateData and each successful poll replace it, SetDataForUI
    /// overwrites its Data, and UpdateUI and the answer coroutine read it.
    /// </summary>
    ServerResponseHolder<InviteSession> LastServerResponse;

    string InviteRefId;
    /// <summary>
    /// isPolling keeps a single polling loop running and is also its stop flag; isUpdating makes
    /// the loop skip rounds while UpdateData fetches; IsDownloading lets only one image download
    /// run at a time.
    /// </summary>
    bool isPolling, isUpdating, IsDownloading = false;
    /// <summary>
    /// URL of the last image that downloaded successfully, so a repeat request for it only makes
    /// the image visible again. It is set to null after a failure so that the retry is not
    /// short-circuited.
    /// </summary>
    string _lastUrl = string.Empty;

    public override void SetDataForUI(string data)
    {
        // Only Data is replaced; the holder object from the last fetch is reused, and UpdateUI
        // still calls IsError on it.
        LastServerResponse.Data = JsonConvert.DeserializeObject<InviteSession>(data);
        StartCoroutine(UpdateUI());
    }


    public void Set(string RefInviteId)
    {
        InviteRefId = RefInviteId;
    }


    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIMessage.text = string.Empty;
        // Fully transparent until a sprite is set; SetTrainerToShow and SetImageCoroutine restore
        // opaque white.
        UIImage.color = new Color(0, 0, 0, 0);
        Buttons.gameObject.SetActive(false);
        UIWhatToDoNext.gameObject.SetActive(false);
    }

    IEnumerator SetImageCoroutine(string URL)
    {
        // Waits one frame at a time until Unity's Caching system reports that it is ready.
        while (!Caching.ready)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(URL))
        {
            yield break;
        }

        // A second request checks again every 3 seconds while another download runs, and may then
        // find its URL already shown or cached.
        while (IsDownloading)
        {
            yield return new WaitForSeconds(3f);
        }

        // The sprite for this URL is already on UIImage, so only its alpha is restored, for
        // example after ClearUI made it transparent.
        if (URL == _lastUrl)
        {
            UIImage.color = new Color(1, 1, 1, 1);
            yield break;
        }

        // Downloads stored below with LocalCache.Set are reused here without going to the network.
        var cached = LocalCache.GetSpriteFromCache(URL);
        if (cached != null)
        {
            UIImage.sprite = cached;
            UIImage.color = new Color(1, 1, 1, 1);
            yield break;
        }

        IsDownloading = true;
        // Only spaces are percent-encoded; every other character is passed as it is.
        WWW www = new WWW(URL.Replace(" ", "%20"));
        yield return www;
        IsDownloading = false;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("SetImage " + www.error);

            // Clearing _lastUrl and starting a new coroutine by name retries the download after 3
            // seconds, and it keeps retrying for as long as it fails; this coroutine ends here.
            _lastUrl = null;
            yield return new WaitForSeconds(3f);
            this.StartCoroutine("SetImageCoroutine", URL);
        }
        else
        {
            Debug.Log("SetImage " + URL);

            // The sprite spans the whole texture, with its pivot at the bottom-left corner.
            UIImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0f, 0f));
            UIImage.color = new Color(1, 1, 1, 1);
            _lastUrl = URL;
            // Stores the raw bytes so that later requests for this URL take the cache branch
            // above.
            LocalCache.Set(URL, www.bytes);
        }
    }


    internal override void OnEnable()
    {
        base.OnEnable();
        // The matching unsubscribe in OnDisable stops the static event from refreshing a screen
        // that is disabled.
        BattleServer.Core.RTE.Commands.InviteUpdateCommand.OnInviteUpdate += InviteUpdateCommand_OnInviteUpdate;
    }

    /// <summary>
    /// Both event arguments are ignored; any invite update fetches the invite again and redraws.
    /// </summary>
    void InviteUpdateCommand_OnInviteUpdate(string arg1, string arg2)
    {
        // Exceptions from the refresh are logged and do not reach the code that raised the event.
        try
        {
            RequestRefresh("Attendere");
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    internal override void OnDisable()
    {
        base.OnDisable();
        BattleServer.Core.RTE.Commands.InviteUpdateCommand.OnInviteUpdate -= InviteUpdateCommand_OnInviteUpdate;
        this.StopCoroutine("ContinousPollingCoroutine");
        // Resetting lastHandled lets a reopened screen act on the same invite state again, and
        // clearing isPolling ends the loop's while condition and lets a new loop start.
        this.lastHandled = null;
        this.isPolling = false;
    }

    IEnumerator ContinousPollingCoroutine()
    {
        // UpdateUI can start this loop on every redraw; the flag keeps only the first loop
        // running.
        if (isPolling)
        {
            yield break;
        }
        isPolling = true;
        while (isPolling)
        {
            // The first fetch comes 5 seconds after the start. Each later round also waits for the
            // fetch and for UpdateUI, so rounds are at least 5 seconds apart.
            yield return new WaitForSeconds(5f);
            // Skipping the round while UpdateData's own fetch runs stops the two from racing to
            // overwrite LastServerResponse.
            if (!isUpdating)
            {
                var response = new ServerResponseHolder<InviteSession>();
                yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);
                if (response != null && response.IsError())
                {
                    // A failed poll keeps the previous response and tries again in the next round.
                    continue;
                }
                var lastState = response.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State;
                LastServerResponse = response;
                // UpdateUI passes the invite to HandleResponse, so a poll that sees the invite
                // complete triggers the completion handling; isPolling is already true, so no
                // second loop starts.
                yield return UpdateUI();
            }
        }
    }

    protected override IEnumerator UpdateData()
    {
        // isUpdating surrounds the fetch to pause polling. The loading panel shown here is hidden
        // at the end of UpdateUI.
        isUpdating = true;
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<InviteSession>();
        yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);
        LastServerResponse = response;
        isUpdating = false;
    }

    private void SetTrainerToShow(Trainer Trainer)
    {
        UIName.text = Trainer.Name;
        // Any value starting with "http" (which includes "https") is downloaded asynchronously, so
        // the name shows at once and the image follows. A value starting with "Trainers/" loads
        // from "Faces/" plus that value, for example "Trainers/a" becomes "Faces/Trainers/a". Any
        // other value loads from the path that Helper returns without its extension.
        if (Trainer.ProfilePic.StartsWith("http"))
        {
            this.StartCoroutine(SetImageCoroutine(Trainer.ProfilePic));
        }
        else
        {
            if (Trainer.ProfilePic.StartsWith("Trainers/"))
            {
                UIImage.sprite = GameResources.Load<Sprite>("Faces/" + Trainer.ProfilePic);
            }
            else
            {
                UIImage.sprite = GameResources.Load<Sprite>(Helper.GetFullPathWithoutExtension(Trainer.ProfilePic));
            }
            UIImage.color = new Color(1, 1, 1, 1);
        }
    }

    public void SendResponseToInvite(bool accepted)
    {
        StartCoroutine(SendResponseToInviteCoroutine(accepted));
    }

    private IEnumerator SendResponseToInviteCoroutine(bool accepted)
    {
        LoadingPanel.SetVisible(true);
        // Nothing has been fetched yet, so the player gets a refusal message for 3 seconds and no
        // request is sent.
        if (LastServerResponse.Data == null)
        {
            SetMessage("Non posso effettaure questa operazione adesso");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }


        var MyInvite = LastServerResponse.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();
        // Only a pending entry may be answered; any other state means the player has already
        // answered.
        if (MyInvite.State != InviteGroup.Recipient.InviteState.Pending)
        {
            SetMessage("Hai già dato una risposta a questo invito!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        var newState = (accepted) ? InviteGroup.Recipient.InviteState.Accepted : InviteGroup.Recipient.InviteState.Declined;

        SetMessage("Attendere\nSto inviando la risposta...\n\nCi vorrà solo un momento!");
        var holder = new ServerResponseHolder<InviteGroup>();
        // The reply from the server is collected in holder. After an error a retry message shows
        // for 3 seconds; otherwise the returned invite goes through HandleResponse, the same as
        // polled states.
        yield return ServerScript.Server.SendResponseToInvite(LastServerResponse.Data.Invite.Id, new InviteUpdateStatusRequest() { State = newState }, holder);


        if (holder.IsError())
        {
            SetMessage("Non riesco ad ottenere una risposta dal server, riprova!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }
        yield return HandleResponse(holder.Data);
    }

    /// <summary>
    /// Id and completion of the last invite acted on, so repeated polls of an invite do not re-show
    /// messages or start the battle twice, while its completion is still acted on once. Cleared on
    /// disable so the screen can react again when reopened.
    /// </summary>
    string lastHandled;
    /// <summary>
    /// Acts on the invite by its kind and completion. An invite that is not complete reopens the
    /// screen through OpenCoroutine. A completed one shows a result message, hides the menu, and
    /// for an accepted battle starts the battle.
    /// </summary>
    private IEnumerator HandleResponse(InviteGroup invite)
    {
        // The key is the id followed by the bool as text. For example, id "abc" gives "abcFalse"
        // while the invite is open and "abcTrue" once it completes, so each of the two states is
        // handled once.
        if (invite.Id + invite.IsCompleted == this.lastHandled)
        {
            yield break;
        }
        this.lastHandled = invite.Id + invite.IsCompleted;
        LoadingPanel.SetVisible(true);
        SetMessage(string.Empty);
        switch (invite.Kind)
        {
            case "Friend":

                if (invite.IsCompleted)
                {
                    // For a completed friend request, a refused or an accepted entry each shows
                    // its message for 3 seconds while the screen reopens, then the menu is hidden;
                    // any other state of the entry does nothing.
                    if (invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State == InviteGroup.Recipient.InviteState.CompletedRefused)
                    {
                        yield return new WaitForEndOfFrame();

                        SetMessage("La richiesta è stata rifiutata.");

                        var c = StartCoroutine(OpenCoroutine());
                        yield return new WaitForSeconds(3f);

                        LoadingPanel.SetVisible(false);

                        MenuToggler.Hide();
                    }
                    else if (invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State == InviteGroup.Recipient.InviteState.CompletedAccepted)
                    {
                        yield return new WaitForEndOfFrame();
                        SetMessage("Perfetto, adesso siete connessi!");
                        var c = StartCoroutine(OpenCoroutine());
                        yield return new WaitForSeconds(3f);

                        LoadingPanel.SetVisible(false);

                        MenuToggler.Hide();
                    }
                }
                else
                {
                    StartCoroutine(OpenCoroutine());
                }

                break;



            case "Battle":

                if (invite.IsCompleted)
                {
                    // A refused battle shows a cancellation message for 3 seconds. Any other
                    // completed state hides the menu at once and starts the battle with
                    // NewBattleId taken from the player's recipient payload.
                    if (invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State == InviteGroup.Recipient.InviteState.CompletedRefused)
                    {
                        yield return new WaitForEndOfFrame();

                        SetMessage("Sfida annullata!");
                        yield return new WaitForSeconds(3f);

                        LoadingPanel.SetVisible(false);

                        MenuToggler.Hide();
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();

                        SetMessage("Perfetto, lo scontro sta per cominciare!");

                        LoadingPanel.SetVisible(false);

                        MenuToggler.Hide();

                        Globals.StartBattle(invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().GetPayload<InviteToBattlePayload>().NewBattleId);
                    }
                }
                else
                {
                    StartCoroutine(OpenCoroutine());
                }

                break;

        }
    }
    protected IEnumerator RunBattle(string battleId)
    {
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator UpdateUI()
    {
        // On a fetch error the message stays for 4 seconds, then the whole menu is hidden.
        if (LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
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

        // If the local player is not a recipient, nothing is drawn and only the loading panel is
        // hidden at the end.
        var MyInvite = Room.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();
        if (MyInvite != null)
        {
            UIMessage.text = (Room.Invite.Kind == "Friend") ? "Posso aggiungerti agli amici?" : "Ti va di lottare?";

            // The trainer shown is always the other party. If the player created the invite, it is
            // the recipient who is not the player. Otherwise it is the creator, matched when the
            // loop reaches the player's own entry.
            foreach (var item in Room.Invite.Recipients)
            {
                if (Room.Invite.Creator.IsSameTarget(ServerScript.Identity) && !item.IsSameTarget(ServerScript.Identity))
                {
                    foreach (var trainer in Room.Trainers)
                    {
                        if (item.IsSameTarget(trainer))
                        {
                            SetTrainerToShow(trainer);
                            break;
                        }
                    }
                }
                else if (!Room.Invite.Creator.IsSameTarget(ServerScript.Identity) && item.IsSameTarget(ServerScript.Identity))
                {
                    foreach (var trainer in Room.Trainers)
                    {
                        if (Room.Invite.Creator.IsSameTarget(trainer))
                        {
                            SetTrainerToShow(trainer);
                            break;
                        }
                    }
                }
            }

            // While the player's entry is pending only the answer buttons show; in every other
            // state a status text replaces them.
            if (MyInvite.State == InviteGroup.Recipient.InviteState.Pending)
            {
                Buttons.gameObject.SetActive(true);
                UIWhatToDoNext.gameObject.SetActive(false);
            }
            else
            {
                Buttons.gameObject.SetActive(false);
                switch (MyInvite.State)
                {
                    case InviteGroup.Recipient.InviteState.Pending:
                        UIWhatToDoNext.text = "In attesa";
                        break;
                    case InviteGroup.Recipient.InviteState.Accepted:
                        // Accepted and Declined are worded differently for the creator, who waits
                        // for answers, and for a recipient, who waits for the others.
                        UIWhatToDoNext.text = (Room.Invite.Creator.IsSameTarget(ServerScript.Identity)) ? "Sei in attesa di una risposta" : "Hai accettato, attendi gli altri.";
                        break;
                    case InviteGroup.Recipient.InviteState.Declined:
                        UIWhatToDoNext.text = (Room.Invite.Creator.IsSameTarget(ServerScript.Identity)) ? "Hai annullato l'invito" : "Hai rifiutato, attendi gli altri.";
                        break;
                    case InviteGroup.Recipient.InviteState.Deleted:
                        UIWhatToDoNext.text = "Questo invito è stato rimosso.";
                        break;
                    case InviteGroup.Recipient.InviteState.CompletedAccepted:
                        UIWhatToDoNext.text = (!Room.Invite.Creator.IsSameTarget(ServerScript.Identity)) ? "Hai accettato questo invito." : "L'invito è stato accettato.";
                        break;
                    case InviteGroup.Recipient.InviteState.CompletedRefused:
                        if (this.LastServerResponse.Data.Invite.Kind == "Battle")
                        {
                            UIWhatToDoNext.text = "Lo scontro non può avvenire perchè uno degli allenatori coinvolti è occupato o ha rifiutato.";
                        }
                        else
                        {
                            UIWhatToDoNext.text = "La richiesta non può avvenire perchè uno degli allenatori coinvolti è occupato o ha rifiutato.";
                        }
                        break;
                }
                UIWhatToDoNext.gameObject.SetActive(true);

                // Polling begins only once the player has answered, so later changes by the other
                // party are picked up without a pushed event.
                if (!isPolling)
                {
                    StartCoroutine(ContinousPollingCoroutine());
                }
                // Because of lastHandled, repeated redraws of the same state return from
                // HandleResponse at once; only a change in completion gets through.
                yield return HandleResponse(Room.Invite);


            }
        }

    
        LoadingPanel.SetVisible(false);

    }

    
}
