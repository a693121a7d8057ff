/*
 * Detail panel for one monster from the box or the squad, with actions to view details, withdraw
 * it into the squad, deposit it in the box or release it. SetMonsterToShow must be called before
 * drawing, since UpdateUI reads Monster. Each action runs a coroutine that calls the server. On
 * success it updates ServerScript.Identity.Squad where relevant, raises OnBoxUpdate and closes the
 * panel.
 */
using BattleClient.Remote;
using BattleLib.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterBoxPanel : BasicController {

	public Action OnBoxUpdate;

	public MenuMonsterController StateView;
	Monster Monster;
	public MenuSquadController SquadPicker;

	public Text UIName;
	public Text UIDescriptions;
	public Image UIImage;
	public Transform ButtonsSquad;
	public Transform ButtonsBox;

	public bool IsBox { get; set; }
	/// <summary>
	/// Squad size when the panel was opened. It drives the six-member withdraw check and the
	/// last-member deposit check.
	/// </summary>
	public int SquadCounter { get; set; }

	protected override void ClearUI() {
		UIName.text = string.Empty;
		UIDescriptions.text = string.Empty;
		// A fully transparent colour hides the image without clearing its sprite.
		UIImage.color = new Color(0, 0, 0, 0);
		ButtonsSquad.gameObject.SetActive(false);
		ButtonsBox.gameObject.SetActive(false);
	}

	protected override IEnumerator UpdateData() {
		yield break;
	}

	protected override IEnumerator UpdateUI() {
		// IsBox picks which set of action buttons is shown.
		ButtonsSquad.gameObject.SetActive(!IsBox);
		ButtonsBox.gameObject.SetActive(IsBox);
		UIName.text = Monster.Name;
		UIDescriptions.text = "Livello " + Monster.Level;
		UIImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + Monster.Species);
		UIImage.color = Color.white;

		yield break;
	}

	public override void SetDataForUI(string data) {
	}

	public void OpenDetails() {
		SystemAudio.Instance.PlayCursor();
		StateView.SetMonsterToShow(Monster.Id);
		StateView.Open();
	}

	public void MoveToSquad() {
		SystemAudio.Instance.PlayCursor();
		StartCoroutine(MoveToSquadCoroutine());
	}

	public void RequestRelease() {
		// The callback receives the pressed button's label, so the answer is matched against "Sì".
		QuestionController.Set("Vuoi davvero rilasciare questo Pokémon?", "Attenzione", new string[] { "Sì", "No" }, (s) => {
			if (s == "Sì") {
				StartCoroutine(ReleaseCoroutine());
			}
		});
		QuestionController.Show();
	}

	internal void SetMonsterToShow(int SquadCounter, Monster Monster, bool IsBox) {
		this.SquadCounter = SquadCounter;
		this.Monster = Monster;
		this.IsBox = IsBox;
	}

	IEnumerator MoveToSquadCoroutine() {
		var holder = new ServerResponseHolder<List<string>>();

		Monster replaceInSquad = null;
		// With six or more in the squad, the player must pick a member to swap out. The coroutine
		// waits while the picker is active. If it closes without a choice, replaceInSquad stays
		// null and the withdraw stops.
		if (SquadCounter >= 6) {
			SquadPicker.OpenForSelection((squadElement) => {
				replaceInSquad = squadElement;
			});

			yield return new WaitWhile(() => SquadPicker.gameObject.activeSelf);
			if (replaceInSquad == null) {
				yield break;
			}
		}
		SetMessage("Attendere\nSto prelevando dal tuo box");
		LoadingPanel.SetVisible(true);

		// An empty string is sent as the replaced id when no swap is needed.
		yield return ServerScript.Server.WithdrawMonster(ServerScript.Identity.Id, Monster.Id, replaceInSquad == null ? string.Empty : replaceInSquad.Id, holder);

		if (holder.IsError() || holder.Data == null) {
			PlayError();
			SetMessage("Si è verificato un errore, riprova");
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
		} else {

			// Keeps the local squad list in step with the server: the swapped member is removed
			// and the withdrawn one added.
			if (replaceInSquad != null && ServerScript.Identity.Squad.Contains(replaceInSquad.Id)) {
				ServerScript.Identity.Squad.Remove(replaceInSquad.Id);
			}
			ServerScript.Identity.Squad.Add(Monster.Id);
			if (OnBoxUpdate != null) {
				OnBoxUpdate();
			}
			LoadingPanel.SetVisible(false);
			MenuToggler.SetVisible(false);

			PlaySuccess();
		}
	}

	IEnumerator ReleaseCoroutine() {
		SetMessage("Attendere\nSto rilasciando il Pokémon nel mondo aperto...");
		LoadingPanel.SetVisible(true);

		var holder = new ServerResponseHolder<bool?>();
		yield return ServerScript.Server.ReleaseMonster(ServerScript.Identity.Id, Monster.Id, holder);

		// A null result counts as an error. True means released, and false means the server
		// refused.
		if (holder.IsError() || !holder.Data.HasValue) {
			SetMessage("Si è verificato un errore, riprova");
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
		} else if (holder.Data.Value == true) {
			SetMessage("Addio " + Monster.Name + "!");
			if (OnBoxUpdate != null) {
				OnBoxUpdate();
			}
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
			MenuToggler.SetVisible(false);
		} else {
			SetMessage("Non posso rilasciare questo Pokémon in questo momento.");
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
		}

	}

	public void MoveToBox() {
		SystemAudio.Instance.PlayCursor();
		StartCoroutine(MoveToBoxCoroutine());
	}

	IEnumerator MoveToBoxCoroutine() {
		// Depositing the only squad member is refused before any request is sent.
		if (SquadCounter == 1) {
			SetMessage("Non puoi depositare questo Pokémon perchè è il tuo unico elemento in squadra!");
			LoadingPanel.SetVisible(true);
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
			yield break;
		}
		SetMessage("Attendere\nSto depositando nel tuo box");
		LoadingPanel.SetVisible(true);

		var holder = new ServerResponseHolder<List<string>>();
		yield return ServerScript.Server.DepositMonster(ServerScript.Identity.Id, Monster.Id, holder);

		if (holder.IsError() || holder.Data == null) {
			SetMessage("Si è verificato un errore, riprova");
			yield return new WaitForSeconds(3f);
			LoadingPanel.SetVisible(false);
		} else {
			// Removes the id only when present, so a monster missing from the local list causes no
			// error.
			if (ServerScript.Identity.Squad.Contains(Monster.Id)) {
				ServerScript.Identity.Squad.Remove(Monster.Id);
			}
			if (OnBoxUpdate != null) {
				OnBoxUpdate();
			}
			LoadingPanel.SetVisible(false);
			MenuToggler.SetVisible(false);
		}
	}

}
