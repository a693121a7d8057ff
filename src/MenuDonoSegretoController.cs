/*
 * Shows the player's own gift code with how many redemptions remain, and redeems a friend's code
 * typed into UIFriendsCode. One holder, created with the field, is reused by both the fetch in
 * UpdateData and the post in MakeRequestCoroutine. UpdateUI reads whichever reply came last. An
 * Inspecting result just displays the data, while any other result shows a message, waits four
 * seconds and hides the menu.
 */
using System.Collections;
using BattleClient.Remote;
using BattleLib.Protocol.Friends;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;

public class MenuDonoSegretoController : BasicController {
    
    public Text UIYourCode;
    public Text UITimes;
    public InputField UIFriendsCode;

    ServerResponseHolder<DonoSegretoResponse> LastServerResponse = new ServerResponseHolder<DonoSegretoResponse>();

    protected MenuDonoSegretoController()
    {
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        // Writes into the shared holder instead of a new one, so a later redeem reply replaces
        // this data in place.
        yield return ServerScript.Server.GetDonoSegreto(LastServerResponse);
    }

    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }
        

        if(LastServerResponse.Data.Result == DonoSegretoResponse.RedeemEnum.Inspecting)
        {
            LoadingPanel.Hide();
        }
        else
        {
            if (LastServerResponse.Data.Result == DonoSegretoResponse.RedeemEnum.CodeNotFound)
            {
                SetMessage("Il codice da te inserito non è valido");
            }
            else if (LastServerResponse.Data.Result == DonoSegretoResponse.RedeemEnum.WaitTime)
            {
                SetMessage("Hai già riscattato questo codice, riprova domani!");
            }
            else if (LastServerResponse.Data.Result == DonoSegretoResponse.RedeemEnum.Full)
            {
                SetMessage("Questo codice è stato già riscattato troppe volte, riprova domani!");
            }
            else if (LastServerResponse.Data.Result == DonoSegretoResponse.RedeemEnum.RedeemOK)
            {
                PlaySuccess();
                SetMessage("Ben fatto! Il tuo amico riceverà a breve il tuo dono segreto!");
                GameViewUpdater.PushAction((p) => p.ForceViewUpdate());
            }
            else
            {
                SetMessage("Si è verificato un errore durante il riscatto del codice.");
            }

            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
        }

        // These fields are still filled after the menu was hidden on a redeem result. Remaining 1
        // gives "volta", 3 gives "volte", and zero or less shows the completed message.
        UIYourCode.text = LastServerResponse.Data.YourCode;
        if (LastServerResponse.Data.Remaining <= 0) UITimes.text = "Codice completato, torna più tardi per averne uno nuovo!";
        else UITimes.text = "Riscattabile ancora " + LastServerResponse.Data.Remaining + " volt" + (LastServerResponse.Data.Remaining==1 ? "a" : "e");
        LoadingPanel.SetVisible(false);
    }

    protected override void ClearUI()
    {
        UIYourCode.text = "NON DISPONIBILE";
    }

    public override void SetDataForUI(string data)
    {
        LastServerResponse.Data = JsonConvert.DeserializeObject<DonoSegretoResponse>(data);
        StartCoroutine(UpdateUI());
    }

    public void PostDonoSegreto()
    {
        // Surrounding spaces are trimmed, so " ABC " is sent as "ABC" and an all-space entry
        // counts as empty.
        string cod = UIFriendsCode.text.Trim();

        if (string.IsNullOrEmpty(cod))
        {
            PlayError();
            return;
        }

        // Entering your own code is rejected with the error sound and sends no request.
        if (cod == UIYourCode.text)
        {
            PlayError();
            return;
        }

        SetMessage("Sto riscattando il codice, attendere ..");
        LoadingPanel.Show();

        StartCoroutine(MakeRequestCoroutine(new DonoSegretoRequest()
        {
            FriendsCode = cod
        }));
    }

    IEnumerator MakeRequestCoroutine(DonoSegretoRequest request)
    {
        // The reply goes into the shared holder; ClearUI resets the code text before UpdateUI runs
        // nested inside this coroutine and refills it.
        yield return ServerScript.Server.PostDonoSegreto(request, LastServerResponse); 
        ClearUI();
        yield return UpdateUI();
    }
}
