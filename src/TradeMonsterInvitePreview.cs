/*
 * Shows a monster-trade invite: the other trainer's name, picture and offered monster, the local
 * player's own offered monster, and answer buttons while the local recipient is still pending.
 * LastServerResponse holds the current invite; SetDataForUI, UpdateData and the polling loop
 * replace it, and UpdateUI and the two response coroutines read it. Set must supply the invite
 * reference id first, because fetching uses it. Once UpdateUI finds the local trainer among the
 * recipients, it starts a five-second polling loop; isPolling keeps that loop single and
 * isUpdating pauses it during rebuilds. Pushed invite updates request a refresh while the
 * component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Invite;
using UnityEngine;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;
using Random = UnityEngine.Random;
using Recipient = BattleLib.Core.InviteGroup.Recipient;

public class TradeMonsterInvitePreview : BasicController
{
    public MenuEvolve EvolveController;
    public MenuSquadController SquadPicker;
    public Text UIName;
    public Text UIMessage;
    public Text UIWhatToDoNext;
    public Image UIImage;
    public Transform Buttons;
    public UITradeElement MyElement;
    public UITradeElement FriendsElement;

    /// <summary>
    /// The invite session currently shown. Polling skips error replies instead of storing them, but
    /// UpdateData stores whatever it gets back.
    /// </summary>
    private ServerResponseHolder<InviteSession> LastServerResponse;
    private String InviteRefId;
    /// <summary>
    /// True while a polling loop runs. Clearing it makes the loop end at its next check and lets
    /// UpdateUI start a new one.
    /// </summary>
    private bool isPolling;
    /// <summary>
    /// Set while UpdateUI runs so that polling does not fetch in the middle of a rebuild.
    /// </summary>
    private bool isUpdating;
    /// <summary>
    /// Shared by every SetImageCoroutine run, so only one picture download is in flight at a time.
    /// </summary>
    private bool IsDownloading;
    /// <summary>
    /// URL of the last picture that loaded successfully; empty or null means none has loaded.
    /// </summary>
    private String _lastUrl = string.Empty;

    /// <summary>
    /// Must be called before UpdateData or polling, because both fetch the invite by this id.
    /// </summary>
    public void Set(String InviteId)
    {
        InviteRefId = InviteId;
    }

    public override void SetDataForUI(String data)
    {
        // A fresh holder, so pushed data is shown even before UpdateData or a poll has run.
        LastServerResponse = new ServerResponseHolder<InviteSession>() { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<InviteSession>(data) };
        StartCoroutine(UpdateUI());
    }

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIMessage.text = string.Empty;
        // A fully transparent colour hides the image until a picture is set.
        UIImage.color = new Color(0, 0, 0, 0);
        Buttons.gameObject.SetActive(false);
        UIWhatToDoNext.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads a profile picture from a URL into UIImage. It waits for Unity's cache to be ready,
    /// ignores an empty URL, and waits in three-second steps while another download runs. A URL
    /// equal to the last loaded one only makes the image opaque again, reusing the sprite already
    /// there; a LocalCache hit is used without downloading.
    /// </summary>
    IEnumerator SetImageCoroutine(String URL)
    {
        while (!Caching.ready)
        {
            yield return null;
        }

        if (String.IsNullOrEmpty(URL))
        {
            yield break;
        }

        while (IsDownloading)
        {
            yield return new WaitForSeconds(3);
        }

        if (URL == _lastUrl)
        {
            UIImage.color = new Color(1, 1, 1, 1);
            yield break;
        }

        var cached = LocalCache.GetSpriteFromCache(URL);
        if (cached != null)
        {
            UIImage.sprite = cached;
            UIImage.color = new Color(1, 1, 1, 1);
            yield break;
        }

        IsDownloading = true;

        // Spaces are the only characters escaped, as %20, before the request.
        WWW www = new WWW(URL.Replace(" ", "%20"));
        yield return www;

        IsDownloading = false;

        // On failure the last URL is forgotten and the coroutine restarts itself by name after
        // three seconds, so a failing URL is retried every three seconds.
        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogError("SetImage " + www.error);
            _lastUrl = null;
            yield return new WaitForSeconds(3);
            StartCoroutine("SetImageCoroutine", URL);
        }
        else
        {
            Debug.Log("SetImage " + URL);
            // The sprite covers the whole texture with its pivot at the bottom-left corner (0,0),
            // and the downloaded bytes go into LocalCache so later calls find them without
            // downloading again.
            UIImage.sprite = Sprite.Create(www.texture,
                new Rect(0, 0, www.texture.width, www.texture.height),
                new Vector2(0, 0));
            UIImage.color = new Color(1, 1, 1, 1);

            _lastUrl = URL;

            LocalCache.Set(URL, www.bytes);
        }
    }

    /// <summary>
    /// Shows the panel and fetches the invite by InviteRefId. The panel stays up here; UpdateUI is
    /// what hides it again.
    /// </summary>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        SetMessage("Attendere");

        ServerResponseHolder<InviteSession> response = new ServerResponseHolder<InviteSession>();
        yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);
        LastServerResponse = response;
    }

    private void SetTrainerToShow(Trainer Trainer, InviteToTradeMonster payload)
    {
        UIName.text = Trainer.Name;

        // A picture name starting with http is downloaded; any other name loads a bundled sprite
        // under Faces.
        if (Trainer.ProfilePic.StartsWith("http"))
        {
            StartCoroutine(
                SetImageCoroutine(Trainer.ProfilePic));
        }
        else
        {
            UIImage.sprite = GameResources.Load<Sprite>("Faces/" + Trainer.ProfilePic);
            UIImage.color = new Color(1, 1, 1, 1);
        }

        SetElementInSlot(FriendsElement, payload);
    }

    public void SendResponseToInvite(bool accepted)
    {
        StartCoroutine(SendResponseToInviteCoroutine(accepted));
    }

    /// <summary>
    /// A null payload empties the slot; otherwise the slot shows the payload's TradedMonster.
    /// </summary>
    private void SetElementInSlot(UITradeElement slot, InviteToTradeMonster payload)
    {
        if (payload == null)
        {
            slot.SetMonster(null);
        }
        else if (payload != null)
        {
            slot.SetMonster(payload.TradedMonster);
        }
    }

    public void OpenSquad()
    {
        // The picker's selection callback starts the coroutine that offers the chosen monster.
        SquadPicker.OpenForSelection((m) =>
        {
            StartCoroutine(SetMySlotCoroutine(m));
        });
    }

    /// <summary>
    /// Offers monster m for the local player's side of the trade. It refuses when the last fetch
    /// failed or when the local recipient has already left Pending.
    /// </summary>
    private IEnumerator SetMySlotCoroutine(Monster m)
    {
        if (LastServerResponse.IsError())
        {
            SetMessage("Non posso effettaure questa operazione adesso");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        var MyInvite = LastServerResponse.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();

        if (MyInvite.State != Recipient.InviteState.Pending)
        {
            SetMessage("Hai già accettato questo scambio!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        LoadingPanel.SetVisible(true);

        ServerResponseHolder<InviteGroup> holder = new ServerResponseHolder<InviteGroup>();
        // The request keeps the state at Pending and carries only the monster id, so choosing a
        // monster does not answer the invite.
        yield return ServerScript.Server.SendResponseToInvite(LastServerResponse.Data.Invite.Id,
            new InviteUpdateStatusRequest()
            {
                State = Recipient.InviteState.Pending,
                Payload = new InviteToTradeMonster()
                {
                    MID = m.Id,
                }
            }, holder);

        if (holder.IsError())
        {
            SetMessage("Non riesco ad ottenere una risposta dal server, riprova!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        MyInvite = holder.Data.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();

        {
            InviteToTradeMonster invitePayload = MyInvite.GetPayload<InviteToTradeMonster>();

            // An empty MID in the returned payload means the server did not take the monster, so
            // the slot is left as it was; otherwise the slot shows the TradedMonster the server
            // sent back.
            if (String.IsNullOrEmpty(invitePayload.MID))
            {
                SetMessage("Non puoi scegliere quel Pokémon!");
                yield return new WaitForSeconds(3);
            }
            else
            {
                MyElement.SetMonster(invitePayload.TradedMonster);
                LoadingPanel.SetVisible(false);
                yield break;
            }
        }

        LoadingPanel.SetVisible(false);

    }


    /// <summary>
    /// Sends the local player's accept or decline. Accepting needs both slots filled: each filled
    /// slot adds one to validMonster, so with only the local monster chosen the count is 1, below
    /// 2, and nothing is sent. Declining skips that check.
    /// </summary>
    private IEnumerator SendResponseToInviteCoroutine(bool accepted)
    {
        LoadingPanel.SetVisible(true);

        if (LastServerResponse.IsError())
        {
            SetMessage("Non posso effettaure questa operazione adesso");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        var MyInvite = LastServerResponse.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();

        if (MyInvite.State != Recipient.InviteState.Pending)
        {
            SetMessage("Hai già dato una risposta a questo invito!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }


        if (accepted)
        {
            int validMonster = 0;

            if (IsSlotFilled(MyElement))
            {
                validMonster++;
            }

            if (IsSlotFilled(FriendsElement))
            {
                validMonster++;
            }

            if (validMonster < 2)
            {
                SetMessage("Prima di accettare attendi che entrambi gli slot siano riempiti!");
                yield return new WaitForSeconds(3);
                LoadingPanel.SetVisible(false);
                yield break;
            }
        }

        Recipient.InviteState newState = accepted ? Recipient.InviteState.Accepted : Recipient.InviteState.Declined;

        SetMessage("Attendere\nSto inviando la risposta...\n\nCi vorrà solo un momento!");

        ServerResponseHolder<InviteGroup> holder = new ServerResponseHolder<InviteGroup>();
        yield return ServerScript.Server.SendResponseToInvite(LastServerResponse.Data.Invite.Id,
            new InviteUpdateStatusRequest()
            {
                State = newState,
            }, holder);

        if (holder.IsError())
        {
            SetMessage("Non riesco ad ottenere una risposta dal server, riprova!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        // The local recipient entry in the reply decides what follows. CompletedAccepted runs
        // TradeCompleted and ends here. CompletedRefused shows an error for three seconds. Every
        // outcome other than CompletedAccepted then goes on to OpenCoroutine.
        MyInvite = holder.Data.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();

        {
            InviteToTradeMonster result = MyInvite.GetPayload<InviteToTradeMonster>();

            if (MyInvite.State == Recipient.InviteState.CompletedAccepted)
            {
                yield return TradeCompleted(holder.Data);
                yield break;
            }
        }


        if (MyInvite.State == Recipient.InviteState.CompletedRefused)
        {
            SetMessage("Si è verificato un errore durante lo scambio.");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
        }

        StartCoroutine(OpenCoroutine());
        
    }

    /// <summary>
    /// Fetches the invite again every five seconds while isPolling is true, skipping a round while
    /// UpdateUI runs and ignoring failed replies.
    /// </summary>
    IEnumerator ContinousPollingCoroutine()
    {
        if (isPolling)
        {
            yield break;
        }

        isPolling = true;

        while (isPolling)
        {
            yield return new WaitForSeconds(5f);

            if (!isUpdating)
            {
                var response = new ServerResponseHolder<InviteSession>();
                yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);

                if (response == null || (response != null && response.IsError()))
                {
                    continue;
                }

                // lastState is read from the response shown so far, before the new one replaces it,
                // so newState below tells whether this poll changed it.
                Recipient.InviteState lastState = Recipient.InviteState.Pending;

                if (LastServerResponse != null && !LastServerResponse.IsError())
                {
                    lastState = LastServerResponse.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State;
                }

                LastServerResponse = response;
                yield return UpdateUI();

                var newState = response.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault().State;

                // Only a change into CompletedAccepted ends the loop through TradeCompleted. For
                // example, a previous Accepted followed by CompletedAccepted triggers it, but
                // CompletedAccepted seen twice in a row does not. With no earlier good response,
                // the previous state counts as Pending.
                if (lastState != newState && response.Data.Invite != null)
                {
                    if (newState == Recipient.InviteState.CompletedAccepted)
                    {
                        yield return TradeCompleted(response.Data.Invite);
                        yield break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the success message for three seconds and hides both the panel and the menu. It then
    /// opens the evolve screen for the traded monster when EvolveController is set and the local
    /// payload flags new evolutions after the trade.
    /// </summary>
    IEnumerator TradeCompleted(InviteGroup invite)
    {
        LoadingPanel.Show();
        SetMessage("Perfetto, lo scambio è avvenuto con successo!");
        yield return new WaitForSeconds(3);
        LoadingPanel.SetVisible(false);
        MenuToggler.SetVisible(false);

        if (EvolveController != null)
        {
            var me = invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();
            var payload = me.GetPayload<InviteToTradeMonster>();

            if (payload.NewEvolutionsAfterTrade)
            {
                EvolveController.MonsterId = payload.TradedMonster.Id;
                EvolveController.Open();

            }
        }
    }

    /// <summary>
    /// Each enable starts from empty slots with polling off and subscribes the update handler that
    /// OnDisable removes; the two calls must stay paired, or the handler would be added more than
    /// once.
    /// </summary>
    internal override void OnEnable()
    {
        base.OnEnable();

        isPolling = false;
        SetElementInSlot(MyElement, null);
        SetElementInSlot(FriendsElement, null);

        BattleServer.Core.RTE.Commands.InviteUpdateCommand.OnInviteUpdate += InviteUpdateCommand_OnInviteUpdate;

    }

    private bool IsSlotFilled(UITradeElement slot)
    {
        return slot.IsFilled();
    }

    internal override void OnDisable()
    {
        base.OnDisable();
        isPolling = false;
        BattleServer.Core.RTE.Commands.InviteUpdateCommand.OnInviteUpdate -= InviteUpdateCommand_OnInviteUpdate;
    }

    /// <summary>
    /// The id and state of the update are not used, so any update refreshes the whole view.
    /// Exceptions are logged here instead of reaching whoever raised the event.
    /// </summary>
    private void InviteUpdateCommand_OnInviteUpdate(string id, string state)
    {
        try
        {
            RequestRefresh("Attendere");
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }


    }

    /// <summary>
    /// Rebuilds the view from LastServerResponse. A failed fetch hides the whole menu after four
    /// seconds, and an invalid session hides the panel after a message. When the local trainer is
    /// not among the recipients, nothing is drawn and polling is not started.
    /// </summary>
    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        // isUpdating tells the polling loop to skip its request while UpdateUI runs.
        isUpdating = true;

        InviteSession Room = LastServerResponse.Data;

        if (!Room.IsValid)
        {
            SetMessage("Non puoi accedere a queste informazioni!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            isUpdating = false;
            yield break;
        }

        var MyInvite = Room.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id).FirstOrDefault();

        if (MyInvite != null)
        {
            UIMessage.text = "Scambiamo?";

            // For each recipient other than the local trainer, the first matching trainer in the
            // session is shown with that recipient's payload. With several other recipients, the
            // last one processed is the one left on screen.
            foreach (Recipient R in Room.Invite.Recipients)
            {
                if (R.IsSameTarget(ServerScript.Identity) == false)
                {
                    foreach (Trainer T in Room.Trainers)
                    {
                        if (R.IsSameTarget(T))
                        {
                            SetTrainerToShow(T, R.GetPayload<InviteToTradeMonster>());
                            break;
                        }
                    }
                }
            }

            SetElementInSlot(MyElement, MyInvite.GetPayload<InviteToTradeMonster>());

            // Pending keeps the answer buttons and the local slot's button usable; any other state
            // disables both and shows a status line instead.
            if (MyInvite.State == Recipient.InviteState.Pending)
            {
                Buttons.gameObject.SetActive(true);
                UIWhatToDoNext.gameObject.SetActive(false);

                MyElement.GetComponentInChildren<Button>().interactable = true;

            }
            else
            {
                Buttons.gameObject.SetActive(false);
                MyElement.GetComponentInChildren<Button>().interactable = false;

                switch (MyInvite.State)
                {
                    case Recipient.InviteState.Pending:
                        UIWhatToDoNext.text = "In attesa";
                        break;
                    case Recipient.InviteState.Accepted:
                        // For Accepted and Declined, the line depends on whether the local trainer
                        // created the invite.
                        UIWhatToDoNext.text = Room.Invite.Creator.IsSameTarget(ServerScript.Identity) ? "Sei in attesa di una risposta" : "Hai accettato, attendi gli altri.";
                        break;
                    case Recipient.InviteState.Declined:
                        UIWhatToDoNext.text = Room.Invite.Creator.IsSameTarget(ServerScript.Identity) ? "Hai annullato l'invito" : "Hai rifiutato, attendi gli altri.";
                        break;
                    case Recipient.InviteState.Deleted:
                        UIWhatToDoNext.text = "Questo invito è stato rimosso.";
                        break;
                    case Recipient.InviteState.CompletedAccepted:
                        UIWhatToDoNext.text = "Lo scambio è avvenuto con successo!";
                        break;
                    case Recipient.InviteState.CompletedRefused:
                        UIWhatToDoNext.text = "Lo scambio è stato annullato.";
                        break;
                }

                UIWhatToDoNext.gameObject.SetActive(true);
            }


            // Polling starts with the first update that finds the local recipient, and the flag
            // check at the start of the loop stops a second loop from running.
            if (!isPolling)
            {
                StartCoroutine(ContinousPollingCoroutine());
            }
        }

        LoadingPanel.SetVisible(false);
        isUpdating = false;
    }
}
