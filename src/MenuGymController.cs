/*
 * Shows a gym at a requested level: it fetches the gym state through the server's entity RPC under
 * the type "Gym", then fills one container with possible bosses and another with the other
 * trainers, each opening a preview panel on click. It then sends the player out when the state
 * asks for more levels, or opens the payment panel when a payout request is present, forwarding
 * its outcome to two UnityEvents. RequestLevel goes with every request, and SetRequestedLevel
 * triggers a full update.
 */
using System;
using System.Collections;
using BattleClient.Remote;
using BattleLib.Protocol;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class MenuGymController : BasicController
{
	private ServerResponseHolder<GymStateResponse> LastServerResponse = new ServerResponseHolder<GymStateResponse>();

	public GymTrainerPreviewPanel GymTrainerPanel;
	
	public Transform Container;
	public Text UITitle, UILevel;
	public Transform ListItemPrefab, BossesContainer;
	public Image UIBackground;

    /// <summary>
    /// Stays -1 until SetRequestedLevel or the inspector sets it; sent as Level in Info and Exit
    /// requests.
    /// </summary>
    public int RequestLevel = -1;

    public string EntityId { get; set; }

    public UIPaymentController UIPaymentController;
    
    public UnityEvent OnPaymentRefused;
    public UnityEvent OnPaymentOK;

	public override void SetDataForUI(string data)
	{
		LastServerResponse.Data = JsonConvert.DeserializeObject<GymStateResponse>(data);
		StartCoroutine(UpdateUI());
    }
	
	/// <summary>
	/// Keeps the whole holder, error included, so UpdateUI can detect a failed fetch; the loading
	/// panel stays visible for UpdateUI to hide.
	/// </summary>
	protected override IEnumerator UpdateData()
	{
		LoadingPanel.SetVisible (true);
        
        ServerResponseHolder<GymStateResponse> response = new ServerResponseHolder<GymStateResponse>();
		
		GymStateRequest request = new GymStateRequest
		{
			Request = GymStateRequest.RequestEnum.Info,
            Code = String.Empty,
            Level = this.RequestLevel
		};

        yield return ServerScript.Server.EntityRPC("Gym", this.EntityId, request, response);

        LastServerResponse = response;
	}

    private bool IsExiting;

    /// <summary>
    /// With showMessage false it shows nothing new and waits 4 seconds before sending, so on the
    /// NeedLevels path the earlier message stays up 3 plus 4 seconds. The IsExiting guard makes a
    /// second call return while one is waiting on its reply.
    /// </summary>
    protected IEnumerator Exit(bool showMessage = true)
    {
        if (IsExiting) { yield break; }
        IsExiting = true;

        if (showMessage) {
            LoadingPanel.SetVisible(true);
            SetMessage("Sto uscendo\nSolo un attimo ... ");
        }
        else {
            yield return new WaitForSeconds(4);
        }

        ServerResponseHolder<GymStateResponse> response = new ServerResponseHolder<GymStateResponse>();

        GymStateRequest request = new GymStateRequest
        {
            Request = GymStateRequest.RequestEnum.Exit,
            Code = String.Empty,
            Level = this.RequestLevel
        };

        yield return ServerScript.Server.EntityRPC("Gym", this.EntityId, request, response);

        IsExiting = false;
        if (response.IsError())
        {
            SetMessage("Non riesco a contattare il server per uscire da questo edificio. Riprova!");
            yield return new WaitForSeconds(4);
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
        StartCoroutine(Exit(true));
    }

    private void OnSelectItem(GymStateResponse.TrainersInGym SelectedTrainer)
	{
		GymTrainerPanel.Set("Gym", this.EntityId, SelectedTrainer, this.RequestLevel);
		GymTrainerPanel.MenuToggler.SetVisible(true);
    }
    
	public void SetRequestedLevel(int Level)
	{
		// Stores the level first, so the full update that follows sends it.
		this.RequestLevel = Level;
		base.RequestFullUpdate();
	}

	protected override IEnumerator UpdateUI()
	{		
		if(LastServerResponse == null || LastServerResponse.IsError()) {
			SetMessage ("Si è verificato un errore.");
			yield return new WaitForSeconds(4);
			MenuToggler.SetVisible(false);
			yield break;
		}
        
        UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + LastServerResponse.Data.Battlefield + ".png");
        UIBackground.color = Color.white;

        UITitle.text = LastServerResponse.Data.Name;
        UILevel.text = "Livello " + LastServerResponse.Data.Level;
		
        List<GymStateResponse.TrainersInGym> bossess = new List<GymStateResponse.TrainersInGym>();

        // Two passes over the same enemies: the first puts PossibleBoss trainers in
        // BossesContainer at prefab scale, the second puts the rest in Container scaled to 0.8.
        foreach (GymStateResponse.TrainersInGym trainer in LastServerResponse.Data.Enemies) {
            if (trainer.PossibleBoss) {
                bossess.Add(trainer);

                Transform instanziedPrefab = Instantiate(ListItemPrefab, this.BossesContainer.position, Quaternion.identity, this.BossesContainer);

                instanziedPrefab.GetComponent<TrainerButton>().Set(trainer);

                GymStateResponse.TrainersInGym current = trainer;

                instanziedPrefab.GetComponentInChildren<Button>().onClick.AddListener(() => {
                    this.OnSelectItem(current);
                });
            }
        }

		foreach(GymStateResponse.TrainersInGym trainer in LastServerResponse.Data.Enemies)
		{
            if (trainer.PossibleBoss) { continue;  }

            Transform instanziedPrefab = Instantiate (ListItemPrefab, this.Container.position, Quaternion.identity, this.Container);
			instanziedPrefab.GetComponent<TrainerButton>().Set(trainer);
			instanziedPrefab.localScale = new Vector3 (0.8f, 0.8f, 0.8f);

            GymStateResponse.TrainersInGym current = trainer;
			
			instanziedPrefab.GetComponentInChildren<Button>().onClick.AddListener (()=> {
				this.OnSelectItem(current);
			});
		}

        // The loading panel hides once the buttons exist and comes back only on the NeedLevels
        // path.
        LoadingPanel.Hide ();
		
		// On NeedLevels the message shows for 3 seconds, Exit(false) waits 4 more and sends the
		// request, then the menu hides; the payment step below never runs.
		if(LastServerResponse.Data.Result == GymStateResponse.ResultEnum.NeedLevels)
		{
            // Mostra messaggio
            LoadingPanel.Show ();
            SetMessage ("Non puoi ancora competere in questa palestra.\nRitorna quando avrai raggiunto il livello 7!");
			yield return new WaitForSeconds(3);

            // Esci
            yield return Exit(false);

            // chiudi actual
            MenuToggler.SetVisible(false);

            yield break;
		}

        // A non-null payout request opens the payment panel with callbacks that only raise
        // OnPaymentOK or OnPaymentRefused; otherwise the panel is hidden.
        if (LastServerResponse.Data.PayoutInformationRequest != null)
        {
            UIPaymentController.Open(() =>
             {
                this.OnPaymentOK.Invoke();
             }, () =>
             {
                this.OnPaymentRefused.Invoke();
             }, LastServerResponse.Data.PayoutInformationRequest);
            UIPaymentController.UIToggler.Show();
        } else {
            UIPaymentController.UIToggler.Hide();
        }
        LoadingPanel.SetVisible(false);
    }
    
    private IEnumerator ForceExit(string msg)
    {
        // Exit(true) replaces msg with its own leaving text, then this waits 4 seconds and hides
        // the menu.
        SetMessage(msg);
        yield return Exit(true);

        yield return new WaitForSeconds(4);

        // chiudi actual
        MenuToggler.SetVisible(false);

        yield break;
    }
	
	protected override void ClearUI()
	{
		UIBackground.color = Color.white;
		UITitle.text = string.Empty;
		UILevel.text = string.Empty;

        // Children are detached before Destroy because Unity destroys them only at the end of the
        // frame; detaching drops childCount at once, so each loop ends.
        while (this.BossesContainer.childCount > 0)
        {
            Transform child = BossesContainer.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        while(this.Container.childCount > 0)
		{
			Transform child = Container.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
	}	
}
