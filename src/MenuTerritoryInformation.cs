/*
 * Shows each point of a territory entity as a preview row. UpdateData and BackgroundRefresh both
 * send an Info request through the "Territory" entity RPC into one shared holder, and
 * BackgroundRefresh also clears and redraws the rows. SetDataForUI takes the same response as
 * JSON.
 */
using BattleClient.Remote;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;

public class MenuTerritoryInformation : BasicController {

	public string EntityId { get; set; }

	public Transform Container;
	public Transform ListItemPrefab;

	/// <summary>
	/// Created once and reused. Each request or SetDataForUI call overwrites its contents.
	/// </summary>
	ServerResponseHolder<TerritoryInformationResponse> LastServerResponse = new ServerResponseHolder<TerritoryInformationResponse>();

	public override void SetDataForUI(string data) {
		LastServerResponse.Data = JsonConvert.DeserializeObject<TerritoryInformationResponse>(data);
		ClearUI();
		StartCoroutine(UpdateUI());
	}

	protected override IEnumerator UpdateData() {
		LoadingPanel.SetVisible(true);
		yield return ServerScript.Server.EntityRPC("Territory", EntityId, new TerritoryInformationRequest() { Request = TerritoryInformationRequest.RequestEnum.Info }, LastServerResponse);
	}

	protected IEnumerator BackgroundRefresh() {
		yield return ServerScript.Server.EntityRPC("Territory", EntityId, new TerritoryInformationRequest() { Request = TerritoryInformationRequest.RequestEnum.Info }, LastServerResponse);
		// UpdateUI only adds rows, so the old ones are removed first.
		ClearUI();
		// Yielding the enumerator makes Unity run UpdateUI as a nested coroutine and wait for it
		// to finish.
		yield return UpdateUI();
	}

	protected override IEnumerator UpdateUI() {
		if (LastServerResponse == null || LastServerResponse.IsError()) {
			SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4f);
			MenuToggler.SetVisible(false);
			yield break;
		}

		foreach (var i in LastServerResponse.Data.Points) {
			Transform el = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
			el.GetComponent<UITerritoryPreview>().Set(i);
		}

		LoadingPanel.SetVisible(false);
	}

	protected override void ClearUI() {
		while (Container.childCount > 0) {
			Transform ch = Container.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}
	}


}
