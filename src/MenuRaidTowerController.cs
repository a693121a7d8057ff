/*
 * Shows one raid tower entity's state and keeps it current while the menu is open. Every server
 * reply lands in the shared LastServerResponse, whether it comes from SetDataForUI, UpdateData,
 * the polling loop or MakeRequestCoroutine, and UpdateUI then redraws from it. UpdateUI starts the
 * polling loop, syncs the trainer and team rows, starts the battle once a battle id arrives and
 * asks the player about pending team requests. Update rewrites the start countdown every frame,
 * and a room update event for this entity makes the poll fire at its next tick.
 */
using System.Collections;
using UnityEngine;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using System;
using BattleClient.Remote;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using BattleLib.Protocol.UserIdentity;
using System.Linq;
using static ServerScript;
using BattleServer.Core.RTE;
using BattleServer.Core.RTE.Commands;

public class MenuRaidTowerController : BasicController
{
	public string EntityId { get; set; }
	public string EntityType { get; set; }
	/// <summary>
	/// Battle id last passed to Globals.StartBattle, so repeated polls that return the same id
	/// start the battle only once.
	/// </summary>
	private string LastBattleId;

	[Header("History")]
	public Transform TrainersContainer;
	public Transform TeamContainer;
	public Text UIDescription;
	public Text UIName;
	public Transform TrainersItemPrefab;
    public Transform TeamItemPrefab;
    public Image UIBackground;
    public Text UIEnemyName;
    public Text UIMainEnemyLevel;
    public Image UIMainEnemyImage;
    public Text UIStartsAt;
    public GameObject UpdateIcon;

    /// <summary>
    /// Shared by every fetch and redraw; RPC replies are written into this same holder rather than
    /// a new one.
    /// </summary>
    private ServerResponseHolder<RaidTowerResponse> LastServerResponse = new ServerResponseHolder<RaidTowerResponse>();

    /// <summary>
    /// Key of the team question last shown, built from request code and sender id; empty means no
    /// question is being tracked.
    /// </summary>
    private string lastQuestionId = string.Empty;

    public override void SetDataForUI(string data)
	{
		LastServerResponse.Data = JsonConvert.DeserializeObject<RaidTowerResponse>(data);
		StartCoroutine(UpdateUI());
	}
	
	internal override void OnEnable()
    {
		base.OnEnable();
		// Subscribed here and removed in OnDisable, so a hidden menu does not react to room
		// updates.
		RoomUpdateCommand.OnRoomUpdateRequest += RoomUpdateCommand_OnRoomUpdateRequest;
    }

	private void RoomUpdateCommand_OnRoomUpdateRequest(string entityId)
	{
		// Events for other entities are ignored; a match only shortens the polling wait, it does
		// not fetch at once.
		if (this.EntityId == entityId)
		{
            RequestImmediateUpdate();
        }
	}
	internal override void OnDisable()
	{
		RoomUpdateCommand.OnRoomUpdateRequest -= RoomUpdateCommand_OnRoomUpdateRequest;
		base.OnDisable();
		// Clearing isPolling ends the loop and lets the next UpdateUI start a fresh one; stopping
		// by name works because UpdateUI starts the coroutine with the same string.
		this.isPolling = false;
		StopCoroutine("PollingCoroutine");
	}

	private bool IsExiting = false;
	protected IEnumerator Exit()
	{
		// A second TryExit while the exit RPC is in flight is ignored.
		if (IsExiting)
		{
			yield break;
		}

		IsExiting = true;
		LoadingPanel.SetVisible(true);
		SetMessage("Sto uscendo, ci vorra solo un attimo ... ");

		var response = new ServerResponseHolder<BattleTowerResponse>();
		// Exit uses the battle tower request and response types, sent to this entity's type and
		// id.
		yield return ServerScript.Server.EntityRPC<BattleTowerResponse>(EntityType, EntityId, new BattleTowerRequest()
		{
			Action = BattleTowerRequest.ActionEnum.Exit
		}, response);

		IsExiting = false;
		if (response.IsError())
		{
			// On failure the message stays four seconds, then the loading panel hides so the
			// player can try again; on success the whole menu is hidden.
			SetMessage("Non riesco a contattare il server per uscire da questo edificio. Riprova!");
			yield return new WaitForSeconds(4.0F);
			LoadingPanel.SetVisible(false);
		}
		else
		{
			// Hide and close the menu
			MenuToggler.Hide();
		}
		IsExiting = false;
	}

	public void TryExit()
	{
		SystemAudio.Instance.PlayCursor();
		StartCoroutine(Exit());
	}

	private bool isPolling = false;
	private int pollingTick = 0;
	private IEnumerator PollingCoroutine()
	{
		// UpdateUI starts this on every redraw, including the redraw this loop runs itself; the
		// flag makes those extra starts return at once, so one loop runs.
		if (isPolling)
		{
			yield break;
		}
		Debug.Log("[RAID] polling ... Starting"); 
		UpdateIcon.gameObject.SetActive(false);
		isPolling = true;
		// Seconds between Inspect calls: 10 while waiting for the start, 3 once StartsAt has
		// passed; within one run of the loop the rate never goes back to 10.
		int maxTick = 10;
		while (isPolling)
		{
			// An errored response keeps the slow rate.
			if (this.LastServerResponse != null && !this.LastServerResponse.IsError() && DateTime.UtcNow >= this.LastServerResponse.Data.StartsAt)
			{
				// Fast update ...
				maxTick = 3;
			}

			Debug.Log("[RAID] polling ... ticks " + this.pollingTick + "/" + maxTick);
			yield return new WaitForSeconds(1.0F);
			this.pollingTick++;
			// Example: with maxTick 3 the tick goes 1, 2, 3 over three one-second waits, then
			// resets to 0 and a fetch runs; the update icon shows only during that RPC.
			if (this.pollingTick >= maxTick)
			{
				this.pollingTick = 0;
				UpdateIcon.gameObject.SetActive(true);
				yield return ServerScript.Server.EntityRPC<RaidTowerResponse>(EntityType, EntityId, new RaidTowerRequest()
				{
					Action = RaidTowerRequest.ActionEnum.Inspect
				}, LastServerResponse);
				UpdateIcon.gameObject.SetActive(false);
				yield return UpdateUI();
			}
		}
	}

	public void RequestImmediateUpdate()
    {
		// Ten meets either maxTick, so after the loop's current one-second wait the tick becomes
		// 11 and the Inspect fetch runs.
		this.pollingTick = 10;
    }


	protected override IEnumerator UpdateData()
	{
		// The panel shown here is hidden again by UpdateUI.
		LoadingPanel.SetVisible(true);
		yield return ServerScript.Server.EntityRPC<RaidTowerResponse>(EntityType, EntityId, new RaidTowerRequest()
		{
			Action = RaidTowerRequest.ActionEnum.Inspect
		}, LastServerResponse);
	}

    protected override IEnumerator UpdateUI()
	{
		// On a missing or failed response the error shows four seconds and the menu closes;
		// polling is not started.
		if (this.LastServerResponse == null || this.LastServerResponse.IsError())
		{
			LoadingPanel.Show();
			this.SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4.0F);
			MenuToggler.SetVisible(false);
			yield break;
		}

		StartCoroutine("PollingCoroutine");
		LoadingPanel.Hide();

		RectTransform containerRect = TrainersContainer.GetComponent<RectTransform>();

		UIName.text = LastServerResponse.Data.Name;
		UIDescription.text = LastServerResponse.Data.Description;
		UIDescription.color = GetColorFromHex(LastServerResponse.Data.HexDescription);
		// An empty Background falls back to the Dungeon2 battleback.
		UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + (string.IsNullOrEmpty(LastServerResponse.Data.Background) ? "Dungeon2" : LastServerResponse.Data.Background) + ".png");
		UIBackground.color = Color.white;

		UIEnemyName.text = LastServerResponse.Data.MainEnemy.Name;
		UIMainEnemyLevel.text = "Livello " + this.LastServerResponse.Data.MainEnemy.Level;
		UIMainEnemyImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + this.LastServerResponse.Data.MainEnemy.Species);
		UIMainEnemyImage.color = Color.white;

		// Trainers (who has joined); an empty list removes every row
		if (this.LastServerResponse.Data.Trainers != null)
		{
			var newRows = new HashSet<String>();
			foreach (var t in this.LastServerResponse.Data.Trainers)
			{
				// Row names, Row plus trainer id, act as keys: Find reuses an existing row and the
				// set collects the names to keep.
				var row = this.TrainersContainer.Find("Row" + t.Id);
				if (row == null)
				{
					// Create
					row = Transform.Instantiate(this.TrainersItemPrefab, this.TrainersItemPrefab.position,
						Quaternion.identity, this.TrainersContainer);
					row.name = "Row" + t.Id;
				}

				row.GetComponent<UIHistoryTrainer>().Set(t.Name, t.ProfilePic);
				newRows.Add("Row" + t.Id);
			}

			//Destroy old rows
			for (var i = 0; i < this.TrainersContainer.childCount; i++)
			{
				var o = this.TrainersContainer.GetChild(i);
				if (!newRows.Contains(o.name))
				{
					// Detaching first drops the child from childCount at once, since Destroy only
					// takes effect at frame end; i-- then revisits the index the next child moved
					// into.
					o.SetParent(null);
					Transform.Destroy(o.gameObject);
					i--; //Position changed
				}
			}
			
			newRows.Clear();
            foreach (var t in this.LastServerResponse.Data.Trainers)
            {
				// The team list leaves out the player and trainers marked NotInYourTeam; each
				// remaining button is told whether this player leads the team.
				if (t.Id == Identity.Id || t.TeamState == RaidTowerResponse.TrainerDefinition.TeamStateEnum.NotInYourTeam)
                {
					continue;
                }

				var row = this.TeamContainer.Find("Row" + t.Id);
				if (row == null)
				{
					// Create
					row = Transform.Instantiate(this.TeamItemPrefab, this.TeamContainer.position,
						Quaternion.identity, this.TeamContainer);
					row.name = "Row" + t.Id;
				}

				row.GetComponent<UIRaidTeamButton>().Set(this, t.Id, t.Name, t.ProfilePic, t.TeamState, this.LastServerResponse.Data.IsTeamLeader);
				newRows.Add("Row" + t.Id);
			}

			//Destroy old rows
			for (var i = 0; i < this.TeamContainer.childCount; i++)
			{
				var o = this.TeamContainer.GetChild(i);
				if (!newRows.Contains(o.name))
				{
					o.SetParent(null);
					Transform.Destroy(o.gameObject);
					i--; //Position changed
				}
			}

		}

		var handleRequest = true;
		// BattleRefId carries either an error or a battle id; an error starts with +err, the text
		// after those four characters is shown, and the menu then closes.
		if (!string.IsNullOrEmpty(LastServerResponse.Data.BattleRefId))
		{
			if (LastServerResponse.Data.BattleRefId.StartsWith("+err"))
			{
				handleRequest = false;
				LoadingPanel.Show();
				this.SetMessage(LastServerResponse.Data.BattleRefId.Substring(4));
				yield return new WaitForSeconds(4.0F);
				MenuToggler.SetVisible(false);
				yield break;
			}
			else
            {
				// Any battle id, new or already started, suppresses the team question below.
				handleRequest = false;
				// A new id starts the battle; later polls with the same id only show the
				// entry-closed text.
				if (LastServerResponse.Data.BattleRefId != LastBattleId)
				{
					LastBattleId = LastServerResponse.Data.BattleRefId;
					UIStartsAt.text = "Avvio in corso ...";
					Globals.StartBattle(LastServerResponse.Data.BattleRefId);
				}
				else
                {
					UIStartsAt.text = "Ingresso terminato";
				}
            }
		}

		// A Code of 0 means no pending request.
		if (handleRequest && LastServerResponse.Data.PendingRequest != null && LastServerResponse.Data.PendingRequest.Code != 0) // Partecipation Request
        {
			var newQuestionId = LastServerResponse.Data.PendingRequest.Code + string.Empty + LastServerResponse.Data.PendingRequest.FromId;
			// Polls keep returning the same request while it is unanswered; comparing keys shows
			// the question once instead of every few seconds.
			if (this.lastQuestionId != newQuestionId)
            {
				this.lastQuestionId = newQuestionId;
				// The code is kept now: a poll may replace the response while the question is open.
				var requestCode = LastServerResponse.Data.PendingRequest.Code + string.Empty;
				// Now, toggle yesno
				QuestionController.Set(LastServerResponse.Data.PendingRequest.FromName + " vuole aggiungerti al suo team. Accetti?", "Richiesta Team", new string[] { "Sì", "No" }, (string selection) => {
					if (selection == "Sì")
					{
						StartCoroutine(MakeRequestCoroutine(RaidTowerRequest.ActionEnum.SetSecretCode, requestCode, true, () => {
							// Clearing the key after the server reply lets the same request be
							// asked again if it is still pending.
							this.lastQuestionId = string.Empty;
						}));
					}
					else
					{
						// A refusal sends the literal refuse in place of a code.
						StartCoroutine(MakeRequestCoroutine(RaidTowerRequest.ActionEnum.SetSecretCode, "refuse", true, () => {
							// After we know the answer from the server!
							this.lastQuestionId = string.Empty;
						}));
					}
				});
				QuestionController.Show();
			}
        }

		LoadingPanel.SetVisible(false);
	}

    protected override void ClearUI()
	{
		// Only trainer rows are removed here; team rows stay and are synced by name in UpdateUI.
		while (TrainersContainer.childCount > 0) {
			Transform t =TrainersContainer.GetChild(0);
			t.SetParent(null);
			Transform.Destroy (t.gameObject);
		}

		UIName.text = string.Empty;
		UIDescription.text = string.Empty;
        UIEnemyName.text = string.Empty;
        // Fully transparent, so no stale enemy sprite shows.
        UIMainEnemyImage.color = new Color(0, 0, 0, 0);
        UIMainEnemyLevel.text = string.Empty;
        UIStartsAt.text = string.Empty;
        UIBackground.color = Color.black;
	}
	
	public void ToggleSubscription()
	{
		StartCoroutine(MakeRequestCoroutine(RaidTowerRequest.ActionEnum.ToggleState, string.Empty, true));
	}
	
	public IEnumerator MakeRequestCoroutine(RaidTowerRequest.ActionEnum action, string data, bool showLoading, Action Callback = null)
	{
		if (showLoading)
		{
			SetMessage("Attendere ... ");
			LoadingPanel.Show();
		}
		var request = new RaidTowerRequest()
		{
			Action = action,
			Data = data
		};
		// The reply replaces the shared response, so a poll and this request write into the same
		// holder.
		yield return ServerScript.Server.EntityRPC<RaidTowerResponse>(EntityType, EntityId, request, this.LastServerResponse);

		// The callback runs only after the redraw ends, including the error path where UpdateUI
		// waits four seconds and hides the menu.
		ClearUI();
		yield return UpdateUI();

		if (Callback != null)
		{
			Callback();
		}
	}

	private void Update()
    {
        if (this.LastServerResponse != null)
        {
            if (this.LastServerResponse.IsError())
            {
                UIStartsAt.text = "In attesa ...";
            }
            else
            {
                // Countdown drops zero parts, e.g. 1h 0m 5s reads "1 ora 5 secondi"; Italian
                // singular/plural endings follow each count. Whole days count as hours.
                var diff = this.LastServerResponse.Data.StartsAt - DateTime.UtcNow;
                if (DateTime.UtcNow < this.LastServerResponse.Data.StartsAt)
                {
                    var buffer = string.Empty;
                    
                    // The cast truncates, so 26.5 hours gives 26 ore; Minutes and Seconds are the
                    // remainders within the hour and minute.
                    if ((int)diff.TotalHours > 0)
                    {
                        buffer += (int)diff.TotalHours + " or" + ((int)diff.TotalHours > 1 ? "e" : "a") + " ";
                    }
                    if (diff.Minutes > 0)
                    {
                        buffer += diff.Minutes + " minut" + (diff.Minutes > 1 ? "i" : "o") + " ";
                    }
                    if (diff.Seconds > 0)
                    {
                        buffer += diff.Seconds + " second" + (diff.Seconds > 1 ? "i" : "o");
                    }

                    this.UIStartsAt.text = buffer;
                }
				else
                {
					if (diff.TotalSeconds == 3D)
                    {
						pollingTick = 7;
                    }
					// After the start, the first 15 seconds show the starting text; later Totals
					// decides the message, e.g. 0 gives Terminato and 2 gives 2 gruppi ancora in
					// lotta.
					if (diff.TotalSeconds > -15)
					{
						UIStartsAt.text = "Avvio in corso ...";
					}
					else
                    {
						if (this.LastServerResponse.Data.Totals == 0)
                        {
							UIStartsAt.text = "Terminato";
						}
                        else
                        {
							UIStartsAt.text = this.LastServerResponse.Data.Totals == 1 ? "1 gruppo ancora in lotta" : this.LastServerResponse.Data.Totals + " gruppi ancora in lotta";
						}
					}
                }
            }
        }
    }
}
