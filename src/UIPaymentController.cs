/*
 * Shows a payment request, lets the player pay or refuse, and reports the outcome through
 * callbacks. Open stores the two callbacks and the request, fills the texts and shows the panel;
 * it must come before AcceptPayment or RefusePayment, which invoke those callbacks. Paying runs as
 * a coroutine that sends the request id to the server, waits for the reply and shows an alert for
 * three seconds on error, completion or refusal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BattleClient.Remote;
using BattleLib.Protocol.Game;
using static ServerScript;

public class UIPaymentController : MonoBehaviour
{
    public UIToggler UIToggler;
    public Text UICost;

    
    public PayoutInformationRequest PayoutInformation;

    /// <summary>
    /// DonePayment and OnCancel are set only by Open and stay null until then.
    /// </summary>
    System.Action DonePayment;
    System.Action OnCancel;
    public UIAlertController Alert;

    public Text UIGold,UIText;

    void Start () {
		
	}
	
	void Update () {
		
	}

    public void Open(System.Action ChooseToPay, System.Action OnCancel, PayoutInformationRequest PayoutInformation)
    {
        this.DonePayment = ChooseToPay;
        this.OnCancel = OnCancel;
        this.PayoutInformation = PayoutInformation;
        UpdateUI();
        UIToggler.Show();
    }

    void UpdateUI()
    {
        UIText.text = PayoutInformation.Text;
        // Gold requests require a MoneyRequest entry in Params, while other kinds show ??? when
        // that entry is missing.
        switch (PayoutInformation.Kind)
        {
            case "GoldPaymentRequest":
                var gold = PayoutInformation.Params["MoneyRequest"];
                UIGold.text = gold;
                break;

            default:
                if (PayoutInformation.Params.ContainsKey("MoneyRequest"))
                    UIGold.text = PayoutInformation.Params["MoneyRequest"];
                else
                    UIGold.text = "???";
                break;


        }
    }

    public void AcceptPayment()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(TryAcceptPayment());
    }

    public void RefusePayment()
    {
        SystemAudio.Instance.PlayCancel();
        // This does not hide the panel.
        OnCancel.Invoke();
    }

    IEnumerator TryAcceptPayment()
    {
        Alert.SetVisible(true);
        Alert.Set("Sto pagando, solo un momento!", "Attenzione");
        var response = new ServerResponseHolder<PayoutInformationRequest>();
        // The server call fills response; after it yields back, response holds either an error or
        // the updated request with its State.
        yield return ServerScript.Server.MakePaymentToPaymentRequest(PayoutInformation.Id, response);
        // On error the panel stays open, so the player can press pay again.
        if(response.IsError())
        {
            SystemAudio.Instance.PlayBuzzer();
            Alert.Set("Si è verificato un errore, riprova!", "Attenzione");
            yield return new WaitForSeconds(3);
            Alert.Hide();
        }
        else if(response.Data.State == PayoutInformationRequest.StateEnum.Done)
        {
            SystemAudio.Instance.PlaySuccessBuy();
            Alert.Set("Grazie del tuo pagamento, solo un momento!", "Attenzione");
            yield return new WaitForSeconds(3);
            
            // DonePayment runs before the alert and the panel are hidden.
            DonePayment.Invoke();
            Alert.Hide();
            UIToggler.Hide();
        }
        else if (response.Data.State == PayoutInformationRequest.StateEnum.Refused)
        {
            SystemAudio.Instance.PlayBuzzer();
            // Kinds starting with Gold get a not-enough-money message; every other kind gets a
            // generic cannot-pay message.
            if (response.Data.Kind.StartsWith("Gold"))
            {
                Alert.Set("Non possiedi quella somma di denaro!", "Attenzione");
            }
            else
            {
                Alert.Set("Non puoi pagare!", "Attenzione");
            }
            yield return new WaitForSeconds(3);
            Alert.Hide();
        }
    }
}
