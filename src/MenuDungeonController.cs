/*
 * Drives a dungeon menu: it asks the remote entity for the state of the current room, draws one
 * button per enemy and, once every enemy is marked beaten, one button per item, and lets the
 * player pick items, move to the next room or leave. Every server call goes through rpcHandler
 * with EntityType, EntityId, CurrentRoom and InstanceCode as text, and each reply lands in a
 * ServerResponseHolder. UpdateData stores the reply in LastServerResponse, which UpdateUI,
 * UpdateBackgroundUI and GotoNextRoom read afterwards; SetDataForUI fills the same holder from
 * JSON instead.
 */
using System;
using System.Collections;
using BattleClient.Remote;
using BattleLib.Protocol;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class MenuDungeonController : BasicController, IEntityRPCController
{
	/// <summary>
	/// SetDataForUI only overwrites Data on this holder, while UpdateData swaps in a whole new
	/// holder, error state included.
	/// </summary>
	private ServerResponseHolder<DungeonStateResponse> LastServerResponse = new ServerResponseHolder<DungeonStateResponse>();
	/// <summary>
	/// Room number sent with every request, starting at 1; Open resets it and only GotoNextRoom
	/// increases it.
	/// </summary>
	private int CurrentRoom = 1;

	public DungeonTrainerPreviewPanel DungeonTrainerPanel;

	public Transform Container;
	public Text UITitle, UILevel, UIRequestText;
	public Transform ListItemPrefab, BagItemPrefab;
	public Image UIBackground;

	/// <summary>
	/// Sent as its decimal text in the Code field of each request and handed in that form to the
	/// trainer panel.
	/// </summary>
	public long InstanceCode;

	/// <summary>
	/// CanGoToNextRoom is set only by UpdateUI when all enemies are marked beaten and cleared by
	/// ClearRoom; IsExiting makes a second Exit return while one is waiting on its reply.
	/// </summary>
	private bool CanGoToNextRoom, IsExiting;

	public Button ButtonNext;

	private EntityRPCHandler rpcHandler = new EntityRPCHandler();

	public string EntityId { get; set; }

	public string EntityType { get; internal set; }

	public EntityRPCHandler RPCHandler
	{
		get
		{
			return rpcHandler;
		}
		// Assigning null installs a fresh handler, so the RPC coroutines always have a handler to
		// call.
		set
		{
			if(value == null)
			{
				rpcHandler = new EntityRPCHandler();
			} else {
				rpcHandler = value;
			}
		}
	}
	
	/// <summary>
	/// Redraws from a state given as JSON, with no request to the server.
	/// </summary>
	public override void SetDataForUI(string data)
	{
		LastServerResponse.Data = JsonConvert.DeserializeObject<DungeonStateResponse>(data);
		StartCoroutine(UpdateUI());
	}

	/// <summary>
	/// Sends an Exit request for the current room. On failure the message stays for 4 seconds, then
	/// the loading panel hides and the menu stays open so the player can retry; on success the
	/// whole menu hides.
	/// </summary>
	protected IEnumerator Exit(string Msg = "Sto uscendo, ci vorrà solo un attimo ... ")
	{
        if (IsExiting) { yield break;  }
        IsExiting = true;

        LoadingPanel.SetVisible (true);
		SetMessage (Msg);

		ServerResponseHolder<DungeonStateResponse> response = new ServerResponseHolder<DungeonStateResponse>();

		DungeonStateRequest request = new DungeonStateRequest
		{
			Request = DungeonStateRequest.RequestEnum.Exit,
			Room = this.CurrentRoom,
            Code = "" + InstanceCode
		};

		yield return rpcHandler.EntityRPC(EntityType, EntityId, request, response);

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
		SystemAudio.Instance.PlayCursor ();
		StartCoroutine (Exit ());
	}
	
	/// <summary>
	/// Leaves the dungeon whatever the ad result was.
	/// </summary>
	public void OnAdResult(ShowResult result)
	{
		TryExit();
	}
	
	/// <summary>
	/// Fetches the Info state of the current room and keeps the whole holder, so UpdateUI can see a
	/// failed call; the loading panel stays visible until UpdateUI hides it.
	/// </summary>
	protected override IEnumerator UpdateData()
	{
		LoadingPanel.SetVisible(true);

		ServerResponseHolder<DungeonStateResponse> response = new ServerResponseHolder<DungeonStateResponse>();

		DungeonStateRequest request = new DungeonStateRequest
		{
			Request = DungeonStateRequest.RequestEnum.Info,
			Room = this.CurrentRoom,
            Code = "" + InstanceCode
        };

        yield return rpcHandler.EntityRPC(EntityType, EntityId, request, response);

		LastServerResponse = response;
	}

	private void OnTrainerSelected(DungeonStateResponse.TrainersInDungeon SelectedTrainer)
	{
		// The panel gets the same handler, entity and instance code, so its own calls address this
		// dungeon instance.
		DungeonTrainerPanel.Set(this.RPCHandler, this.EntityType, this.EntityId, SelectedTrainer, "" + InstanceCode);
		DungeonTrainerPanel.MenuToggler.SetVisible(true);
	}
	
	private void OnItemSelected(DungeonStateResponse.ItemInDungeon SelectedItem, GameObject buttonObject)
	{
		SystemAudio.Instance.PlayCursor();
		StartCoroutine(TryTakeItem(SelectedItem, buttonObject));
	}
	
	/// <summary>
	/// Sends PickItem with the item Id as Target; the loading panel hides as soon as the reply
	/// arrives, before the result is checked.
	/// </summary>
	protected IEnumerator TryTakeItem(DungeonStateResponse.ItemInDungeon Item, GameObject buttonObject)
	{
		LoadingPanel.SetVisible (true);
		SetMessage("Sto raccogliendo l'oggetto, attendere ...");
		
		ServerResponseHolder<DungeonStateResponse> response = new ServerResponseHolder<DungeonStateResponse>();
		
		DungeonStateRequest request = new DungeonStateRequest
		{
			Request = DungeonStateRequest.RequestEnum.PickItem,
			Room = this.CurrentRoom,
			Code = "" + InstanceCode,
			Target = Item.Id
		};

        yield return rpcHandler.EntityRPC(EntityType, EntityId, request, response);

        LoadingPanel.SetVisible (false);
		
		DungeonStateResponse results = response.Data;
		
		// A transport error, missing data or an Unknow result keeps the button. Any other non-OK
		// result means the item is already gone, so its button is removed anyway.
		if(response.IsError() || results == null || results.Result == DungeonStateResponse.ResultEnum.Unknow)
		{
			PlayError ();
			ShowAlert("Si è verificato un errore, riprova.", "Attenzione");
		} else if(results.Result != DungeonStateResponse.ResultEnum.OK){
			PlayError ();
			ShowAlert("Non trovo più questo oggetto!", "Attenzione");
			Destroy (buttonObject);
		} else if(results.Result == DungeonStateResponse.ResultEnum.OK){
			LoadingPanel.SetVisible (false);
			Destroy (buttonObject);
		}


	}

    /// <summary>
    /// GotoNextRoom uses this at the last room, where the menu closes without an Exit request.
    /// </summary>
    IEnumerator CloseInSec(int sec)
    {
        yield return new WaitForSeconds(sec);
        MenuToggler.Hide();
    }

	public override void Open()
	{
		// Reset before base.Open so any request made after opening asks for room 1.
		CurrentRoom = 1;
		base.Open();
	}

	/// <summary>
	/// Checks run in order: the flag set by UpdateUI, presence of data, last room, then enemies. At
	/// the last room (TotalRooms equal to CurrentRoom) it shows a message and closes after 4
	/// seconds instead of advancing.
	/// </summary>
	public void GotoNextRoom()
	{
		if(!CanGoToNextRoom)
		{
			ShowAlert("Non puoi andare avanti in questo momento.", "Attenzione");
			return;
		}

        if (LastServerResponse.Data == null) {
            return;
        }

        if (LastServerResponse.Data.TotalRooms == CurrentRoom) {
            SetMessage("Congratulazioni!\n\nSei alla fine del Dungeon.\nVerrai portato fuori tra qualche secondo!");
            LoadingPanel.Show();
            StartCoroutine(CloseInSec(4));
            return;
        }

        if (LastServerResponse.Data.Enemies == null) {
            return;
        }

        if (LastServerResponse.Data.Enemies.Length == 0) {
            return;
        }

        int amouts = 0;
		
		foreach(DungeonStateResponse.TrainersInDungeon trainer in LastServerResponse.Data.Enemies)
		{
			// An enemy counts only when beaten and its WaitFor is non-zero; with 3 enemies all
			// beaten but one with WaitFor zero, amouts is 2 and the room is not left.
			if(trainer.WinnedAgaints && trainer.WaitFor != TimeSpan.Zero)
			{
                amouts++;
            }
        }

        // Only when every enemy passes does CurrentRoom grow, followed by a refresh that fetches
        // the new room.
        if (amouts == LastServerResponse.Data.Enemies.Length) {
            CurrentRoom++;
            RequestRefresh("Attendere, sto andando avanti ... ");
        } else {
            ShowAlert("Devi ripulire questa stanza prima di poter procedere!", "Attenzione");
        }
    }

    /// <summary>
    /// A missing or failed response turns the background black; otherwise the sprite is loaded by
    /// battlefield name from Battlebacks.
    /// </summary>
    private void UpdateBackgroundUI()
    {
        if(LastServerResponse == null || LastServerResponse.IsError()) {
			UIBackground.color = Color.black;
		} else if (LastServerResponse.Data.Enemies.Length > 0) {
            // The background uses the battlefield of the last enemy in the list; a room with no
            // enemy keeps the background it has.
            UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + LastServerResponse.Data.Enemies[LastServerResponse.Data.Enemies.Length - 1].Battlefield + ".png");
            UIBackground.color = Color.white;
        }
    }
	
	/// <summary>
	/// On a missing or failed response it shows an error for 4 seconds and hides the menu.
	/// Otherwise it clears the room, adds one button per enemy and counts the beaten ones.
	/// </summary>
	protected override IEnumerator UpdateUI() {

        if(LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage ("Si è verificato un errore.");
			yield return new WaitForSeconds(4);
			MenuToggler.SetVisible(false);
			yield break;
		}

        // aggiorna sfondo
        UpdateBackgroundUI();

        // pulisci container
        ClearRoom();

       // imposta le informazioni
        UITitle.text = LastServerResponse.Data.Name;
		// Shows the server's Level against TotalRooms; Level 2 of 5 rooms reads "Stanza 2/5".
		UILevel.text = "Stanza " + LastServerResponse.Data.Level + "/" + LastServerResponse.Data.TotalRooms;
		
		int wins = 0;
		
		foreach(DungeonStateResponse.TrainersInDungeon trainer in LastServerResponse.Data.Enemies)
		{
			if(trainer.WinnedAgaints)
			{
				wins++;
			}

			Transform instanziedPrefab = Instantiate (ListItemPrefab, Container.position, Quaternion.identity, Container);
			instanziedPrefab.localScale = new Vector3(0.8f, 0.8f, 1);
			
			instanziedPrefab.GetComponent<TrainerButton>().Set(trainer);
			
			DungeonStateResponse.TrainersInDungeon currentTrainer = trainer;
			
			// Each listener captures its own trainer through the local copy made just above.
			instanziedPrefab.GetComponentInChildren<Button>().onClick.AddListener (()=> {
				this.OnTrainerSelected(currentTrainer);
			});
		}

		// The label compares TotalRooms with the local CurrentRoom, not with Data.Level.
		if(LastServerResponse.Data.TotalRooms == CurrentRoom)
		{
			UIRequestText.text = "Ultima stanza!";
		}else {
			UIRequestText.text = "Ripulisci questa stanza per procedere";
		}
		
		// Items appear and the next button unlocks only when every enemy is beaten and there is at
		// least one; a room with no enemies stays locked. This count ignores WaitFor, which
		// GotoNextRoom also checks.
		if(wins == LastServerResponse.Data.Enemies.Length && LastServerResponse.Data.Enemies.Length > 0)
		{
			this.CanGoToNextRoom = true;
			ButtonNext.interactable = true;

            foreach(DungeonStateResponse.ItemInDungeon gift in  LastServerResponse.Data.Items)
			{

				Transform instanziedPrefab = Instantiate (BagItemPrefab, Container.position, Quaternion.identity, Container);
				instanziedPrefab.localScale = new Vector3(0.8f, 0.8f, 1);
				
				instanziedPrefab.GetComponent<UIItemButton>().Set(gift.Name, 1, gift.Icon);
				
				DungeonStateResponse.ItemInDungeon currentGift = gift;
				
				instanziedPrefab.GetComponentInChildren<Button>().onClick.AddListener (()=> {
					// The button's GameObject is passed so TryTakeItem can destroy it after the
					// pick.
					this.OnItemSelected(currentGift, instanziedPrefab.gameObject);
				});
			}
		}
		
		// ShouldExit above 0 starts Exit, which keeps the loading panel up; 2 picks the message
		// about an exhausted team, 1 and any other value the plain one. At 0 or below the loading
		// panel hides here.
		if (LastServerResponse != null && !LastServerResponse.IsError () && LastServerResponse.Data.ShouldExit > 0) {
            if (LastServerResponse.Data.ShouldExit == 1)
            {
                StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
            } else if(LastServerResponse.Data.ShouldExit == 2)
            {
                StartCoroutine(Exit("La tua squadra è esausta!\n\nVerrai portato fuori tra qualche secondo!"));
            } else
            {
                StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
            }
		} else {
			LoadingPanel.SetVisible(false);
		}

    }
	
	protected override void ClearUI()
	{
		UIBackground.color = Color.black;
		UITitle.text = string.Empty;
		UILevel.text = string.Empty;
		ClearRoom ();
	}
	
	/// <summary>
	/// Each child is detached before Destroy because Unity destroys objects only at the end of the
	/// frame; detaching drops childCount at once, so the loop ends. Advancing is locked until
	/// UpdateUI sets it again.
	/// </summary>
	private void ClearRoom()
	{
		CanGoToNextRoom = false;
		while(Container.childCount > 0)
		{
			Transform child = Container.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		ButtonNext.interactable = false;
	}
	
	public void SetForView(string Name)
	{
		// Hide onlye if is not a normal dungeon, as only in this has pos
		if(Name != "Normal")
		{
			this.ButtonNext.gameObject.SetActive(false);
		}
	}
}
