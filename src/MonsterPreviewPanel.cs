/*
 * Shows a wild monster entity and lets the player engage it alone or together with an online
 * friend. SetupUI fills the details and uses the JSONPayload keys "caught", "group" and "control"
 * to set the caught badge and the engage buttons. TryEngage sends InviteToBattle and starts the
 * battle with the id that comes back. TryEngageWithGroup lets the player pick a friend and sends
 * InviteToBattleWithGroup; on success ContinousPollingCoroutine waits up to 1.5 minutes for the
 * battle to start or the invite to be settled. UICloser is hidden while polling and shown again by
 * OnDisable and by most polling outcomes.
 */
using System;
using System.Linq;
using BattleLib.Protocol.RPC;
using UnityEngine;
using UnityEngine.UI;

public class MonsterPreviewPanel : GenericEntityPreviewPanel
{
    /// <summary>
    /// Optional: every use checks it for null first.
    /// </summary>
    public Image UICaught;
    public Text UICanBeControllerText;
    
    public Transform UIEngageWithGroupButton;
    public Transform UIEngageButton;

    public MenuOnMapController FriendsPicker;

    public GameObject UICloser;

    /// <summary>
    /// Hides the group button and the button container; the single engage button is left for
    /// SetupUI to set.
    /// </summary>
    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        UIImage.color = new UnityEngine.Color(0, 0, 0, 0);
        UICanBeControllerText.text = string.Empty;
        if (UICaught != null)
        {
            UICaught.gameObject.SetActive(false);
        }

        Buttons.gameObject.SetActive(false);
        UIEngageWithGroupButton.gameObject.SetActive(false);
    }

    public void TryEngage()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(EngageCoroutine());
    }

    System.Collections.IEnumerator EngageCoroutine()
    {
        LoadingPanel.SetVisible(true);

        SetMessage("Attendere\nSto ingaggiando!");

        var data = new MonsterOperationRequest()
        {
            Operation = MonsterOperationRequest.OperationKindEnum.InviteToBattle
        };

        var holder = new BattleClient.Remote.ServerResponseHolder<MonsterOperationResponse>();
        yield return ServerScript.Server.EntityRPC<MonsterOperationResponse>("Monster", EntityId, data, holder);
        var results = holder.Data;

        // On a connection error the reply is not read at all.
        if (holder.IsError())
        {
            SetMessage("Si è verificato un errore di connessione, riprova");
            PlayError();
        }
        else if (results.OperationResult == MonsterOperationResponse.OperationResultEnum.Failed)
        {
            switch (results.StateDescription)
            {
                case "alreadyinbattle":
                    SetMessage("Attualmente risulti occupato in un altra battaglia!");
                    break;

                case "malreadyinbattle":
                    SetMessage("Questo Pokémon è occupato in un altra battaglia al momento!");
                    break;

                case "cantfight":
                    SetMessage("Non puoi ingaggiare questo Pokémon perchè la tua squadra è esausta!");
                    break;

                default:
                    SetMessage("Non puoi ingaggiare questo Pokémon in questo momento!");
                    break;
            }
            PlayError();
        }
        else if (results.OperationResult == MonsterOperationResponse.OperationResultEnum.OK)
        {
            LoadingPanel.SetVisible(false);
            var battleId = results.StateDescription;

            if (!string.IsNullOrEmpty(battleId))
            {
                PlaySuccess();
                Globals.StartBattle(battleId);
                MenuToggler.SetVisible(false);
                // Also hides the UIToggler on the parent object, so the panel's container closes;
                // the parent must have one.
                transform.parent.GetComponent<UIToggler>().SetVisible(false);
                yield break;
            }
        }

        // An error, a failure, or an OK reply with an empty id leave the message up for 3 seconds
        // before the loading panel is hidden.
        yield return new WaitForSeconds(3f);
        LoadingPanel.SetVisible(false);
    }

    // Multi Group
    public void TryEngageWithGroup()
    {
        SystemAudio.Instance.PlayCursor();

        // The picked friend is ignored when null, when it has no Entity, or when its OnlineTill
        // time in UTC has passed. Only one friend is passed, though the coroutine accepts several.
        FriendsPicker.OpenFor("Trainer", (EntityMarker f) =>
        {
            if (f == null) return;
            if (f.Entity == null) return;
            if (DateTime.UtcNow > f.OnlineTill) return;

            StartCoroutine(EngageWithGroupCoroutine(new[]
            {
                f
            }));
        });
    }

    System.Collections.IEnumerator EngageWithGroupCoroutine(params EntityMarker[] friends)
    {
        LoadingPanel.SetVisible(true);

        SetMessage("Attendere\nSto invitando i tuoi amici ...");

        // Datas carries the entity id of each invited friend.
        var data = new MonsterOperationRequest()
        {
            Operation = MonsterOperationRequest.OperationKindEnum.InviteToBattleWithGroup,
            Datas = friends.Select(x => x.Entity.Id).ToArray()
        };

        var holder = new BattleClient.Remote.ServerResponseHolder<MonsterOperationResponse>();
        yield return ServerScript.Server.EntityRPC<MonsterOperationResponse>("Monster", EntityId, data, holder);
        var results = holder.Data;

        if (holder.IsError())
        {
            SetMessage("Si è verificato un errore di connessione, riprova");
            PlayError();
        }
        else if (results.OperationResult == MonsterOperationResponse.OperationResultEnum.Failed)
        {
            switch (results.StateDescription)
            {
                case "alreadyinbattle":
                    SetMessage("Attualmente risulti occupato in un altra battaglia!");
                    break;

                case "malreadyinbattle":
                    SetMessage("Questo Pokémon è occupato in un altra battaglia al momento!");
                    break;

                case "cantfight":
                    SetMessage("Non puoi ingaggiare questo Pokémon perchè la tua squadra è esausta!");
                    break;

                case "friendsnothuman":
                    SetMessage("Alcuni allenatori che hai invitato non vogliono schierarsi dalla tua parte!");
                    break;

                case "friendsbusy":
                    SetMessage("Uno dei tuoi amici risulta occupato in battaglia!");
                    break;
                    
                case "friendsoffline":
                    SetMessage("Uno dei tuoi amici è andato offline. Riprova quando sarà online!");
                    break;

                default:
                    SetMessage("Non puoi ingaggiare questo Pokémon in questo momento!");
                    break;
            }
            PlayError();
        }
        else if (results.OperationResult == MonsterOperationResponse.OperationResultEnum.OK)
        {
            // The loading panel stays up because polling keeps writing its progress messages into
            // it.
            LoadingPanel.SetVisible(true);

            // On success, StateDescription is the invite reference id that polling asks the server
            // about.
            var inviteRef = results.StateDescription;

            if (!string.IsNullOrEmpty(inviteRef))
            {
                PlaySuccess();
                SetMessage("Attendere\nI giocatori non hanno ancora risposto ...");
                StartCoroutine(ContinousPollingCoroutine(inviteRef));
                yield break;
            }
            else
            {
                PlayError();
                SetMessage("Non puoi ingaggiare questo Pokémon in questo momento!");
            }
        }

        yield return new WaitForSeconds(3f);
        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// UICloser is shown again here because polling hides it, so the panel can still be closed
    /// after polling is cut short.
    /// </summary>
    internal override void OnDisable()
    {
        base.OnDisable();
        UICloser.SetActive(true);
        StopCoroutine("ContinousPollingCoroutine");
    }

    // Multi Follow up
    System.Collections.IEnumerator ContinousPollingCoroutine(string InviteRefId)
    {
        UICloser.SetActive(false);
        var ticks = 0;
        var starts = System.DateTime.UtcNow;
        // The deadline is fixed at the start, so a run begun at 12:00:00 stops looping after
        // 12:01:30.
        while (System.DateTime.UtcNow <= starts.AddMinutes(1.5))
        {
            yield return new WaitForSeconds(1f);
            ticks++;

            string battleId = null;
            // A battle already reported through Globals takes priority over the invite state.
            if (Globals.HasPendingBattle(out battleId))
            {
                SetMessage("Perfetto, lo scontro sta per cominciare!");
                LoadingPanel.SetVisible(false);
                MenuToggler.Hide();
                Globals.StartBattle(battleId);
                yield break;
            }

            // Only ticks 5, 10, 15 and so on go on to query the server.
            if (ticks % 5 != 0)
            { continue; }

            // O ogni 5 secondi chiedo una repsonse
            var response = new BattleClient.Remote.ServerResponseHolder<BattleLib.Protocol.Invite.InviteSession>();
            yield return ServerScript.Server.GetInvitesFromRefId(InviteRefId, response);

            // A transport error is silently retried at the next fifth tick.
            if (response != null && response.IsError())
            {
                continue;
            }

            // Se non valido o non trovato allora esco
            if (!response.Data.IsValid)
            {
                PlayError();
                SetMessage("Sessione non valida. Riprova!");
                yield return new WaitForSeconds(5f);
                LoadingPanel.Hide();
                UICloser.SetActive(true);
                yield break;
            }

            // Leggo il mio invite
            var MyInvite = response.Data.Invite.Recipients.Where(x => x.ID == ServerScript.Identity.Id && x.TypeName == "Trainer").FirstOrDefault();

            if (MyInvite == null) {
                PlayError();
                SetMessage("Non sei coninvolto in questa battaglia!");
                yield return new WaitForSeconds(5f);
                LoadingPanel.Hide();
                UICloser.SetActive(true);
                yield break;
            }

            // Controllo se il mio stato è cambiato
            if (MyInvite.State == BattleLib.Core.InviteGroup.Recipient.InviteState.CompletedAccepted)
            {
                // The UI changes wait until the end of the frame.
                yield return new WaitForEndOfFrame();
                UICloser.SetActive(true);
                SetMessage("Perfetto, lo scontro sta per cominciare!");
                LoadingPanel.SetVisible(false);
                MenuToggler.Hide();
                // An accepted invite carries the new battle id in its InviteToBattlePayload.
                Globals.StartBattle(MyInvite.GetPayload<BattleLib.Protocol.Invite.InviteToBattlePayload>().NewBattleId);
                yield break;
            }
            else if (MyInvite.State == BattleLib.Core.InviteGroup.Recipient.InviteState.CompletedRefused) {
                yield return new WaitForEndOfFrame();
                UICloser.SetActive(true);
                SetMessage("Qualcuno ha accettato lo scontro ma non può entrare in battaglia poichè la sua squadra non è disponibile al momento.");
                yield return new WaitForSeconds(3f);
                LoadingPanel.SetVisible(false);
                MenuToggler.Hide();
                yield break;
            }
            else
            {
                // Any other state keeps polling.
                SetMessage("Attendere\nSei ancora in attesa ...");
            }

        }
        // Reached only when the 1.5-minute window runs out without an outcome.
        UICloser.SetActive(true);

        SetMessage("Nessuna risposta all'invito!");

        yield return new WaitForSeconds(2f);
        LoadingPanel.Hide();
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        // The picture name becomes a resource path, so "25" loads "Sprites/Big/25.png".
        UIImage.sprite = GameResources.Load<UnityEngine.Sprite>("Sprites/Big/" + LastResponse.Data.Picture + ".png");
        UIImage.color = UnityEngine.Color.white;
        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);
        // Shown for every monster unless its control level below hides it.
        this.UIEngageButton.gameObject.SetActive(true);
        
        // With an empty payload, the caught badge and the group button keep the hidden state
        // ClearUI gave them.
        if (!string.IsNullOrEmpty(LastResponse.Data.JSONPayload)) {
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(LastResponse.Data.JSONPayload);
            if (UICaught != null)
            {
                if (data != null && data.ContainsKey("caught"))
                {
                    // bool.Parse throws on any value other than "true" or "false" in some letter
                    // case.
                    UICaught.gameObject.SetActive(bool.Parse(data["caught"]));
                }
                else
                {
                    UICaught.gameObject.SetActive(false);
                }
            }
            if (UIEngageWithGroupButton != null && data != null && data.ContainsKey("group"))
            {
                // The group button is shown only when the value is exactly "1".
                UIEngageWithGroupButton.gameObject.SetActive(data["group"] == "1");
            }
            if (UICanBeControllerText != null)
            {
                if (data != null && data.ContainsKey("control"))
                {
                    // "0" only shows a warning and leaves the buttons as they are, "2" hides both
                    // engage buttons, and any other value shows the single engage button.
                    switch (data["control"])
                    {
                        case "0":
                            UICanBeControllerText.text = "Il tuo livello di controllo è troppo basso per questo Pokémon!";
                            break;

                        case "2":
                            UICanBeControllerText.text = "Questa specie non è ancora disponibile per te.";
                            this.UIEngageButton.gameObject.SetActive(false);
                            this.UIEngageWithGroupButton.gameObject.SetActive(false);
                            break;

                        default:
                            this.UIEngageButton.gameObject.SetActive(true);
                            break;
                    }
                }
            }
            else
            {
                // Belongs to the null check on UICanBeControllerText: without that text field the
                // engage button is shown whatever the control value is.
                this.UIEngageButton.gameObject.SetActive(true);
            }
        }
    }
}
