/*
 * Lets the player choose one of three spawn levels. UpdateData fetches the spawn config for the
 * current identity as a string dictionary, and UpdateUI highlights the button whose value matches
 * its level entry. SetSpawnLevel sends the chosen level and redraws from the reply.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using static ServerScript;

public class MenuSpawnController : BasicController
{
	public ServerResponseHolder<Dictionary<string, string>> LastServerResponse { get; private set; }
	public Button[] Buttons;

	public override void SetDataForUI(string data)
	{
		this.LastServerResponse.Data = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
		StartCoroutine(UpdateUI());
	}

	protected override void ClearUI()
	{
	}

	protected override IEnumerator UpdateData()
	{
		LoadingPanel.SetVisible(true);
		// A fresh holder per fetch; SetDataForUI writes into whatever holder this left.
		LastServerResponse = new ServerResponseHolder<Dictionary<string, string>>();
		yield return ServerScript.Server.GetSpawnConfig(Identity.Id, LastServerResponse);
	}

	protected override IEnumerator UpdateUI()
	{
		if (this.LastServerResponse == null || this.LastServerResponse.IsError())
		{
			this.SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4.0F);
			MenuToggler.SetVisible(false);
			yield break;
		}

		LoadingPanel.SetVisible(false);

		// The reply must hold a level key, since the dictionary indexer throws when it is absent.
		// Buttons needs at least three entries, in the order min, mid, max.
		var currentLevel = LastServerResponse.Data["level"];
		this.UpdateButtonStyle(Buttons[0], "min", currentLevel);
		this.UpdateButtonStyle(Buttons[1], "mid", currentLevel);
		this.UpdateButtonStyle(Buttons[2], "max", currentLevel);
	}

	private void UpdateButtonStyle(Button ButtonRef, string ButtonVale, string CurrentLevel)
	{
		var Label = ButtonRef.GetComponentInChildren<Text>();

		// Exactly one button at most is bold yellow; a level matching none leaves all white.
		if (CurrentLevel == ButtonVale)
		{
			Label.fontStyle = FontStyle.Bold;
			Label.color = Color.yellow;
		}
		else
		{
			Label.fontStyle = FontStyle.Normal;
			Label.color = Color.white;
		}
	}

	public void SetSpawnLevel(string level)
    {
		StartCoroutine(this.TrySetSpawnLevel(level));
    }

	private IEnumerator TrySetSpawnLevel(string level)
    {
		this.PlayCursor();
		LoadingPanel.SetVisible(true);

		var response = new ServerResponseHolder<Dictionary<string, string>>();
		// The request targets me rather than an identity id.
		yield return ServerScript.Server.SetSpawnConfig("me", level, response);

		if (response.IsError())
        {
			this.PlayError();
			SetMessage("Si è verificato un errore, riprova!");
			yield return new WaitForSeconds(3.0F);
			LoadingPanel.SetVisible(false);
			yield break;
        }

		this.PlaySuccess();
		// On error the old response and highlight are kept; on success the reply becomes the shown
		// state, so the highlight follows the level the server returned.
		this.LastServerResponse = response;
		yield return UpdateUI();
		LoadingPanel.SetVisible(false);
	}
}
