/*
 * Shows an open-world attack summary. UpdateData sends an empty request for the configured entity
 * and stores the reply. UpdateUI then fills in the enemy name and both point totals. SetDataForUI
 * lets pushed JSON replace the data and trigger a redraw.
 */
using System.Collections;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using BattleClient.Remote;
using static ServerScript;
using BattleLib.Protocol.RPC;

public class MenuOpenWorldAttackController : BasicController
{
    public Transform Content;
    ServerResponseHolder<OpenWorldAttackResponse> LastServerResponse;

    public Text UIEnemyName;
    public Text UIEnemyPoints;
    public Text UIPlayersPoints;


    public string EntityId { get; set; }
    public string EntityType { get; internal set; }

    protected override IEnumerator UpdateData()
    {
        // Hides the content during the fetch so old values are not shown. The reply is stored even
        // on error so that UpdateUI can report it.
        Content.gameObject.SetActive(false);
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<OpenWorldAttackResponse> response = new ServerResponseHolder<OpenWorldAttackResponse>();
        OpenWorldAttackRequest request = new OpenWorldAttackRequest();

        yield return ServerScript.Server.EntityRPC<OpenWorldAttackResponse>(EntityType, EntityId, request, response);

        LastServerResponse = response;
    }

    public override void SetDataForUI(string data)
    {
        LastServerResponse.Data = JsonConvert.DeserializeObject<OpenWorldAttackResponse>(data);
        StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateUI()
    {
        // On missing or failed data it shows an error for 4 seconds, hides the menu, and leaves
        // the content hidden.
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);

            MenuToggler.SetVisible(false);
            yield break;
        }

        Content.gameObject.SetActive(true);
        UIEnemyName.text = LastServerResponse.Data.EnemyName;
        // Appending an empty string turns the number into label text.
        UIEnemyPoints.text = LastServerResponse.Data.EnemysPoints + string.Empty;
        UIPlayersPoints.text = LastServerResponse.Data.PlayersPoints + string.Empty;

        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// Nothing is created at runtime, and each redraw overwrites the labels, so there is nothing to
    /// clear.
    /// </summary>
    protected override void ClearUI()
    {

    }
}
