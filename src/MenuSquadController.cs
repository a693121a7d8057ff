/*
 * Lists the player's squad as buttons. A button either opens the monster's detail view or, when
 * the list was opened through OpenForSelection, hands the chosen monster to a callback. The squad
 * comes from GetSquad for the current identity, or as JSON through SetDataForUI. Rows with a drag
 * component report network activity, errors and slot swaps, and each swap is copied into the
 * cached list.
 */
using BattleClient.Remote;
using BattleLib.Core;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuSquadController : BasicController {

	public Transform Container;
	public Transform ListItemPrefab;

	/// <summary>
	/// Null until UpdateData runs. SetDataForUI writes into it, so it must have been fetched first.
	/// </summary>
	ServerResponseHolder<List<Monster>> LastServerResponse;

	public MenuMonsterController StateView;
	Action<Monster> OpenForSelectionCallback;

	public override void SetDataForUI(string data) {
		LastServerResponse.Data = JsonConvert.DeserializeObject<List<Monster>>(data);
		StartCoroutine(UpdateUI());
	}

	public override void Open() {
		OpenForSelectionCallback = null;
		base.Open();
	}

	public void OpenForSelection(Action<Monster> cb) {
		// Open clears the callback, so it is stored only after Open returns.
		Open();
		OpenForSelectionCallback = cb;
	}

	protected override IEnumerator UpdateData() {
		LoadingPanel.SetVisible(true);
		ServerResponseHolder<List<Monster>> response = new ServerResponseHolder<List<Monster>>();
		yield return ServerScript.Server.GetSquad(ServerScript.Identity.Id, response);
		LastServerResponse = response;
	}

	protected virtual void OnSelectItem(Monster m) {
		if (OpenForSelectionCallback != null) {
			// The callback is copied and cleared before the menu hides and it runs. A later plain
			// Open or click then does not reuse it.
			var callback = OpenForSelectionCallback;
			OpenForSelectionCallback = null;
			MenuToggler.SetVisible(false);
			callback(m);
		} else {
			StateView.SetMonsterToShow(m.Id);
			StateView.Open();
		}
	}

	protected override IEnumerator UpdateUI() {

		if (LastServerResponse == null || LastServerResponse.IsError()) {
			SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4f);
			MenuToggler.SetVisible(false);
			yield break;
		}
		// Rows are cleared here because ClearUI does nothing in this class.
		while (Container.childCount > 0) {
			Transform ch = Container.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}

		foreach (var m in LastServerResponse.Data) {
			Transform el = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
			RectTransform tr = el.GetComponent<RectTransform>();
			el.GetComponent<UISquadElement>().SetElement(m);
			var dr = el.GetComponent<UIRemoteDragableMonster>();
			if (dr != null) {
				dr.MonsterId = m.Id;
				dr.OnNetwork += (state) => {
					LoadingPanel.SetVisible(state);
				};
				dr.OnError += (sender, error) => {
					SetMessage("Si è verificato un errore durante lo spostamento del Pokémon, riprova");
				};
				// Mirrors the server-side swap in the cached list: OldSlot 0 and NewSlot 2
				// exchange entries 0 and 2.
				dr.OnSuccess += (OldSlot, NewSlot) => {
					var t = LastServerResponse.Data[OldSlot];
					LastServerResponse.Data[OldSlot] = LastServerResponse.Data[NewSlot];
					LastServerResponse.Data[NewSlot] = t;
				};
			}
			el.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(m));
		}

		LoadingPanel.SetVisible(false);

	}

	protected override void ClearUI() {
	}

}
