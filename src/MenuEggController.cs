/*
 * Shows one egg's incubation status and lets the player hatch it. SetEggToShow picks the source:
 * with only an id, UpdateData sends an INSPECT request, while with a loaded EggProtocolResponse it
 * reuses that data without a request. Both overloads clear LastServerResponse first. HatchEgg runs
 * TryHatchEgg, which sends REQUEST_HATCH and, on success, hides this menu and plays the hatch
 * animation in MenuMonster for the new monster.
 */
using System;
using System.Collections;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Core.Entities;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;

public class MenuEggController : BasicController {

    ServerResponseHolder<EggProtocolResponse> LastServerResponse;

    public Image UIImage;
    public Text UIName;
    public Text UIDescription;
    public Button UIButton;

    public MenuMonsterController MenuMonster;

    public MenuEggController()
    {
    }

    /// <summary>
    /// Id sent with both the INSPECT and the REQUEST_HATCH requests.
    /// </summary>
    string EggId{get;set;}

    /// <summary>
    /// When set, UpdateData uses this instead of asking the server.
    /// </summary>
    EggProtocolResponse ProfileToShow {get;set;}

    public override void SetDataForUI(string data) {
        // A fresh holder is created here, so no earlier UpdateData is needed.
        LastServerResponse = new ServerResponseHolder<EggProtocolResponse>() { Data = JsonConvert.DeserializeObject<EggProtocolResponse>(data) };
        StartCoroutine(UpdateUI());
    }

    public void SetEggToShow(string EggId)
    {
        this.EggId = EggId;
        this.ProfileToShow = null;
        this.LastServerResponse = null;
    }

    /// <summary>
    /// Shows an already loaded egg without a request; hatching from this view sends its id.
    /// </summary>
    public void SetEggToShow(EggProtocolResponse Egg)
    {
        this.EggId = Egg.Egg.Id;
        this.ProfileToShow = Egg;
        this.LastServerResponse = null;
    }

    protected override IEnumerator UpdateData()
    {
        if (ProfileToShow != null)
        {
            this.LastServerResponse = new ServerResponseHolder<EggProtocolResponse>()
            {
                Error = string.Empty,
                Data = ProfileToShow
            };
        }
        else { 
            LoadingPanel.SetVisible(true);
            ServerResponseHolder<EggProtocolResponse> response = new ServerResponseHolder<EggProtocolResponse>();

            yield return ServerScript.Server.EggOperation(new EggProtocolRequest
            {
                Action = EggProtocolRequest.ActionEnum.INSPECT,
                ID = this.EggId
            }, response);

            LastServerResponse = response;
        }
    }

    public void HatchEgg()
    {
        SystemAudio.Instance.PlayCursor();
        // Started by method name, so renaming TryHatchEgg requires changing this string too.
        StartCoroutine("TryHatchEgg");
    }

    private IEnumerator TryHatchEgg()
    {
        LoadingPanel.SetVisible(true);
        SetMessage("Attendere ... ");

        ServerResponseHolder<EggProtocolResponse> serverResponse = new ServerResponseHolder<EggProtocolResponse>();

        yield return ServerScript.Server.EggOperation(new EggProtocolRequest
        {
            ID = this.EggId,
            Action = EggProtocolRequest.ActionEnum.REQUEST_HATCH
        }, serverResponse);

        // On an error reply the loading panel is hidden after three seconds and the menu stays
        // open.
        if (serverResponse == null || serverResponse.IsError())
        {
            PlayError();
            SetMessage("Si è verificato un errore, riprova più tardi!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
            yield break;
        }
        else
        {
            // A FAILS result shows an alert; every other result is treated as a hatch.
            if(serverResponse.Data.Result == EggProtocolResponse.ResultEnum.FAILS)
            {
                PlayError();
                ShowAlert("Non riesco a schiudere questo uovo in questo momento! Riprova più tardi!", "Attenzione");
                yield break;
            }
            else
            {
                PlaySuccess();
                // The animation runs on the main camera's FollowCamera, so it does not depend on
                // this menu, which is hidden on the next line.
                Camera.main.GetComponent<FollowCamera>().StartCoroutine(HatchAnimation(serverResponse.Data.Monster));
                MenuToggler.Hide();
            }
        }

    }

    private IEnumerator HatchAnimation(BattleLib.Core.Monster m)
    {
        // After half a second the monster view is opened on the new monster's id, and the egg
        // animation then runs as a coroutine on that view.
        yield return new WaitForSeconds(0.5f);
        MenuMonster.SetMonsterToShow(m.Id);
        MenuMonster.Open();
        yield return MenuMonster.StartCoroutine(
            EvolveAnimationScript.RunCoroutine("egg", false, false, ""+(m.SpriteIndex),
            m.IsShiny, m.Sex == BattleLib.Core.Monster.SexEnum.Female, "L'uovo si sta schiudendo", "Congratulazioni!\nE' uscito " + m.Name + "!")
        );
    }

    protected override IEnumerator UpdateUI() {

        if (LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        // Default text for an egg that is not incubated. Only a hatchable egg makes UIButton
        // interactable, and ClearUI is what turns it off again.
        string desc = "Questo uovo non è incubato.";

        if(LastServerResponse.Data.Egg.Incubated)
        {
            if (LastServerResponse.Data.Egg.CanBeHatched())
            {
                desc = "Questo uovo può essere schiuso!\nClicca sull'uovo per procedere!";
                UIButton.interactable = true;
            }
            else
            {
                // Remaining distance in kilometres. Under 0.01 it shows an almost-there text;
                // above 1 it is shown in km, otherwise in metres, with one or two decimals: 2.25
                // gives "2.25" km, 0.5 gives "500.0" m, and exactly 1 gives "1000.0" m.
                double dist = LastServerResponse.Data.Egg.RequiredDistance - LastServerResponse.Data.Egg.DoneDistance;
                if (dist < 0.01)
                {
                    desc = "Ci sei quasi, manca poco!";
                }
                else
                {
                    if (dist > 1) desc = "Passeggia ancora per " + string.Format("{0:0.0#}", dist) + " Km per schiudere questo uovo.";
                    else desc = "Passeggia ancora per " + string.Format("{0:0.0#}", (dist * 1000)) + " m per schiudere questo uovo.";
                }
            }
        }

        UIDescription.text = desc;

        LoadingPanel.SetVisible(false);
    }

    protected override void ClearUI() {
        LoadingPanel.SetVisible(true);
        UIDescription.text = string.Empty;
        UIButton.interactable = false;
    }

}
