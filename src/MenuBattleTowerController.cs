/*
 * Shows a battle tower's hall-of-fame ranking, its matchmaking state and the player's
 * subscription, using server calls addressed by EntityType and EntityId. Every action request goes
 * through MakeRequestCoroutine, which stores the reply in LastServerResponse and redraws through
 * ClearUI and UpdateUI. While a reply says matchmaking is running, UpdateUI starts
 * SearchingPolling through EnsureSearching. SearchingPolling repeats the Matchmaking request and
 * stops matchmaking if it times out. The isPolling flag keeps a second polling loop from starting,
 * and OnEnable and OnDisable stop all coroutines and reset it. A reply carrying
 * MatchmakingBattleRefId ends polling and starts the battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleLib.Protocol.Game;
using BattleClient.Remote;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ServerScript;

public class MenuBattleTowerController : BasicController
{
	/// <summary>
	/// Together with EntityType, identifies the tower on every server call made here.
	/// </summary>
	public string EntityId { get; set; }

	public string EntityType { get; set; }

	public UIToggler SearchingOpponentUI;

	public Text SearchingOpponentUIText;

	public Text SubscriptionText;

	public Transform OnNewOpponentButton;

	public HallOfFameTrainerPreviewController TrainerPreviewController;

	public Transform Container;

	public Text UILevel;

	public Text UIName;

	public int Level;

	public Transform ListItemPrefab;

	public Transform NoItemsPrefab;

	public Image UIBackground;

	private bool IsExiting = false;

	private ServerResponseHolder<BattleTowerResponse> LastServerResponse = new ServerResponseHolder<BattleTowerResponse>();

	/// <summary>
	/// Skips the server round trip: the given JSON becomes the current reply and the UI is redrawn
	/// from it.
	/// </summary>
	public override void SetDataForUI(string data)
	{
		LastServerResponse.Data = JsonConvert.DeserializeObject<BattleTowerResponse>(data);
		StartCoroutine(UpdateUI());
	}

    /// <summary>
    /// Asks the server to leave the tower. The menu is hidden only on success; on error a message
    /// stays up for four seconds before the loading panel closes. The reply goes into a local
    /// holder, so LastServerResponse is left unchanged.
    /// </summary>
    protected IEnumerator Exit()
    {
        // Stops repeated taps from sending several Exit requests at once.
        if (IsExiting) yield break;

        IsExiting = true;
        LoadingPanel.SetVisible(true);
        SetMessage("Sto uscendo, ci vorra solo un attimo ... ");

        var response = new ServerResponseHolder<BattleTowerResponse>();
        var request = new BattleTowerRequest
        {
            Action = BattleTowerRequest.ActionEnum.Exit
        };
        yield return ServerScript.Server.EntityRPC<BattleTowerResponse>(EntityType, EntityId, request, response);

        IsExiting = false;

        if (response.IsError())
        {
            SetMessage("Non riesco a contattare il server per uscire da questo edificio. Riprova!");
            yield return new WaitForSeconds(4f);
            LoadingPanel.SetVisible(false);
        }
        else
        {
            MenuToggler.Hide();
        }

        IsExiting = false;
    }

    public void TryExit()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(Exit());
    }

	/// <summary>
	/// Stops coroutines left from a previous opening, including polling, and empties the ranking
	/// rows before the base class runs.
	/// </summary>
	internal override void OnEnable()
	{
        StopAllCoroutines();

        isPolling = false;

        ClearList();

        base.OnEnable();
		
	}

	internal override void OnDisable()
	{
		base.OnDisable();

		StopAllCoroutines();

		// Cancella polling
        isPolling = false;
	}

	/// <summary>
	/// Fetches the tower state with an Inspect request and replaces LastServerResponse with the
	/// reply, error or not.
	/// </summary>
	protected override IEnumerator UpdateData()
	{
		LoadingPanel.SetVisible(true);

        var response = new ServerResponseHolder<BattleTowerResponse>();
        var request = new BattleTowerRequest
        {
            Action = BattleTowerRequest.ActionEnum.Inspect
        };

        yield return ServerScript.Server.EntityRPC<BattleTowerResponse>(EntityType, EntityId, request, response);
        LastServerResponse = response;
	}

	protected override IEnumerator UpdateUI()
	{
        // Pannellino di STATO 

        if (LastServerResponse == null || LastServerResponse.IsError())
	    {
	        LoadingPanel.Show();
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
	        yield break;
	    }

	    // From here on Data is read without a null check, so a reply that is not an error is
	    // expected to carry Data.
	    LoadingPanel.Hide();

        {
            var hof = LastServerResponse.Data.HallOfFame;
            var rect = Container.GetComponent<RectTransform>();

            UILevel.text = LastServerResponse.Data.HallOfFame.Name;

            // Falls back to the Dungeon2 backdrop when the hall of fame names no background.
            UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + (string.IsNullOrEmpty(hof.Background)  ? "Dungeon2" : hof.Background)  + ".png");
            UIBackground.color = Color.white;

            if (hof.Trainers.Length > 0)
            {
                int cnt = 0;
                var shown = new List<string>();
                // cnt counts every trainer in points order, including skipped ones, so the rank
                // label stays true. For example, a local player ranked 15th still gets a row
                // labelled #15 after the top ten.
                foreach (var item in hof.Trainers.OrderByDescending(x => x.Points))
                {
                    cnt++;
                    if (cnt > 10)
                    {
                        if (item.TrainerId != Identity.Id)
                            continue;
                    }
                    shown.Add(item.TrainerId);

                    // Rows are named after TrainerId, so a row that already exists for a trainer
                    // is found and updated in place instead of duplicated.
                    var row = Container.Find(item.TrainerId);

                    if (row == null)
                    {
                        row = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
                        row.name = item.TrainerId;
                    
                        // The click listener is attached only when the row is first made.
                        row.GetComponentInChildren<Button>().onClick.AddListener(() => OnSelectItem(item));
                    }

                    row.GetComponent<UIButtonHallOfFameEntry>().Set(item.Name, "" + item.Level, "" + item.Points, item.ProfilePic, "#" + cnt);
                    // Rows follow the ranking, reused ones too.
                    row.SetAsLastSibling();
                }

                // Delete unused gameobject
                for (int i = 0; i < Container.childCount; i++)
                {
                    var child = Container.GetChild(i);
                    // Any child whose name matches no trainer shown above (the top 10 and the
                    // local player) is removed; i is stepped back because SetParent(null) shifts
                    // the remaining children down by one.
                    if (!shown.Contains(child.name))
                    {
                        child.SetParent(null);
                        Destroy(child.gameObject);
                        i--;
                    }
                }
            }
            else
            {
                // An empty hall of fame replaces every row with a single placeholder.
                ClearList();

                Instantiate(NoItemsPrefab, Container.position, Quaternion.identity, Container);
            }
        }

        // Pannellini di searching .. 
        {
            // An IsMatchmaking value of 1 or 2, or AwaitingMatch, counts as searching. The attempt
            // number shown is pollingCounter plus one.
            var isSearching = LastServerResponse.Data.IsMatchmaking >= 1 || LastServerResponse.Data.AwaitingMatch;
            if (isSearching)
            {
                EnsureSearching();

                string matchmakingMessage = "Sto cercando un avversario, attendere ... \n\nTentativo " + (1 + pollingCounter);
                SearchingOpponentUI.Show();

                // Without a MatchmakingId no opponent has been proposed yet, so the opponent
                // button is hidden. With one, the text depends on whether the opponent is a real
                // player. A value of 2 means the other side must still confirm, and the button
                // stays disabled meanwhile.
                if (string.IsNullOrEmpty(LastServerResponse.Data.MatchmakingId))
                {
                    OnNewOpponentButton.gameObject.SetActive(false);
                }
                else
                {
                    if (LastServerResponse.Data.IsRealPlayer)
                    {
                        matchmakingMessage = "Giocatore disponibile!";

                        if (LastServerResponse.Data.IsMatchmaking == 2)
                        {
                            matchmakingMessage = "Attendi che il giocatore sia pronto ... ";
                        }
                    }
                    else
                    {
                        matchmakingMessage = "Avversarsio disponibile!";

                        if (LastServerResponse.Data.IsMatchmaking == 2)
                        {
                            matchmakingMessage = "Attendi che l'avversarsio sia pronto ... ";
                        }
                    }

                    OnNewOpponentButton.gameObject.SetActive(true);
                    OnNewOpponentButton.GetComponent<Button>().interactable = LastServerResponse.Data.IsMatchmaking != 2;
                }

                SearchingOpponentUIText.text = matchmakingMessage;
            }
            else
            {
                SearchingOpponentUI.Hide();
            }
        }


        {
            string subscriptionstringr = "Al momento la tua sottoscrizione in questa torre lotta è\n\n";
            // Only 0 means not subscribed; any other value shows as subscribed.
            if (LastServerResponse.Data.IsSubscriber == 0)
                subscriptionstringr += "<color=red>Non sottoscritto</color>";
            else
                subscriptionstringr += "<color=green>Sottoscritto</color>";

            subscriptionstringr += "\n\nSottoscrivendo la lista riceverei richieste di lotta anche all'esterno della torre.";

            SubscriptionText.text = subscriptionstringr;
        }

        // Se mi hanno accettato, faccio partire la battaglia
	    if (!string.IsNullOrEmpty(LastServerResponse.Data.MatchmakingBattleRefId))
	    {
	        // Polling is stopped before the battle starts so no further Matchmaking requests go
	        // out for this tower.
	        isPolling = false;
            StopCoroutine("SearchingPolling");
            Globals.StartBattle(LastServerResponse.Data.MatchmakingBattleRefId);
	    }

        LoadingPanel.SetVisible(false);
	}

	private void OnSelectItem(HallOfFameResponse.Element e)
	{
        TrainerPreviewController.Open();
        TrainerPreviewController.Set(e);
    }

	/// <summary>
	/// Resets only the title and darkens the background; ranking rows are kept so UpdateUI can
	/// reuse them.
	/// </summary>
	protected override void ClearUI()
	{
		UILevel.text = string.Empty;
	    UIBackground.color = Color.black;
    }

	private void ClearList()
	{
		// Always takes child 0 and detaches it first. Destroy only takes effect later, so without
		// SetParent(null) childCount would not drop and the loop would not end.
		while (Container.childCount > 0)
		{
			var child = Container.GetChild(0);

			child.SetParent(null);
			Destroy(child.gameObject);
		}
	}

    /// <summary>
    /// Sends the first Matchmaking request with the loading panel, then begins polling. If polling
    /// is already running, the new loop logs an error and ends.
    /// </summary>
    public void StartSearching()
    {
        StartCoroutine(MakeRequestCoroutine(BattleTowerRequest.ActionEnum.Matchmaking, true));
        StartCoroutine("SearchingPolling");
    }

    /// <summary>
    /// UpdateUI calls this on every searching reply, so polling resumes after the menu was reopened
    /// or polling was cut short.
    /// </summary>
    void EnsureSearching()
    {
        if (!isPolling)
        {
            StartCoroutine("SearchingPolling");
        }
    }

    public void AcceptBattle()
    {
        StartCoroutine(MakeRequestCoroutine(BattleTowerRequest.ActionEnum.AcceptMatchmakingInvite, true));
    }

    /// <summary>
    /// Stops the local polling loop right away, while the stop request is still on its way to the
    /// server.
    /// </summary>
    public void StopMatchmaking()
    {
        StartCoroutine(MakeRequestCoroutine(BattleTowerRequest.ActionEnum.StopMatchmakimg, true));
        StopCoroutine("SearchingPolling");
        isPolling = false;
    }

    public void ToggleSubscription()
    {
        StartCoroutine(MakeRequestCoroutine(BattleTowerRequest.ActionEnum.ToggleSubscription, true));
    }

    /// <summary>
    /// Attempts made by the running polling loop. It is reset to 0 when a loop starts and shown in
    /// the searching message.
    /// </summary>
    int pollingCounter = 0;
    bool isPolling = false;
    /// <summary>
    /// Makes four Matchmaking requests, each after a five-second wait, so about twenty seconds plus
    /// request time. After that, a reply still at IsMatchmaking 1 gets a timeout message for three
    /// seconds and a StopMatchmakimg request. An error reply, or one without Data, is stopped at
    /// once. Any other state is left as it is.
    /// </summary>
    IEnumerator SearchingPolling()
    {
        if (isPolling)
        {
            Debug.LogError("BattleTower already polling!");
            yield break;
        }

        isPolling = true;
        pollingCounter = 0;

        while (pollingCounter < 4)
        {
            yield return new WaitForSeconds(5f);

            Debug.Log("Matchmaking ... ");
            yield return MakeRequestCoroutine(BattleTowerRequest.ActionEnum.Matchmaking, false);

            pollingCounter++;
        }

        if (!LastServerResponse.IsError() && LastServerResponse.Data != null)
        {
            if (LastServerResponse.Data.IsMatchmaking == 1)
            {
                if (string.IsNullOrEmpty(LastServerResponse.Data.MatchmakingId))
                {
                    SearchingOpponentUIText.text = "Non ci sono avversarsi disponibili in questo momento!";
                }
                else
                {
                    SearchingOpponentUIText.text = "Operazione annullata per timeout!";
                }
                yield return new WaitForSeconds(3f);
                yield return MakeRequestCoroutine(BattleTowerRequest.ActionEnum.StopMatchmakimg, false);
            }
        }
        else
        {
            SearchingOpponentUIText.text = "Operazione annullata";
            yield return MakeRequestCoroutine(BattleTowerRequest.ActionEnum.StopMatchmakimg, false);
        }

        isPolling = false;
    }

    /// <summary>
    /// Every request here sets EnableRealTrainers. The loading panel shown when showLoading is set
    /// is hidden again by UpdateUI. The nested UpdateUI finishes before this coroutine does, so
    /// polling sees the redrawn state.
    /// </summary>
    IEnumerator MakeRequestCoroutine(BattleTowerRequest.ActionEnum action, bool showLoading)
    {
        if (showLoading)
        {
            SetMessage("Attendere ... ");
            LoadingPanel.Show();
        }

        var response = new ServerResponseHolder<BattleTowerResponse>();
        var request = new BattleTowerRequest
        {
            Action = action,
            EnableRealTrainers = true,
        };

        yield return ServerScript.Server.EntityRPC<BattleTowerResponse>(EntityType, EntityId, request, response);

        LastServerResponse = response;
        ClearUI();
        yield return UpdateUI();
    }

}
