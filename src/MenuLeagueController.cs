/*
 * Guides the player through the rooms of one league instance, with one enemy trainer per room and
 * CurrentRoom counting from 1. UpdateData sends an Info request with the instance code, level and
 * room. UpdateUI builds the current room from the cached reply, then acts on its result: it exits
 * on a ShouldExit code or closes when the result is not OK. GotoNextRoom moves on using the same
 * cached reply, but only after UpdateRoomUI has found the room's trainer beaten, and past the last
 * room it congratulates the player and closes. The trainer button opens TrainerPanel for that
 * room's enemy.
 */
using System.Collections;
using System;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuLeagueController : BasicController
{
    /// <summary>
    /// Assigned by UpdateData, and SetDataForUI writes into its Data, so a holder must already be
    /// in place before SetDataForUI runs.
    /// </summary>
    ServerResponseHolder<GymStateResponse> LastServerResponse;
    public GymTrainerPreviewPanel TrainerPanel;
    public Transform Container;
    public Text UITitle;
    public Text UIRoom;
    public Text UILevel;
    public Text UIRequestText;
    public Transform ListItemPrefab;
    public Image UIBackground;
    /// <summary>
    /// One-based, so room n shows Enemies[n - 1].
    /// </summary>
    public int CurrentRoom = 1;
    /// <summary>
    /// Set to true only by UpdateRoomUI when the room's trainer is beaten, and reset by ClearRoom.
    /// </summary>
    private bool CanGoToNextRoom;
    public Button ButtonNext;


    public int Level
    {
        get;
        set;
    }

    public string EntityId
    {
        get;
        set;
    }

    public string EntityType
    {
        get;
        internal set;
    }

    public long InstanceCode
    {
        get;
        internal set;
    }



    public string[] LevelsDefinition = new string[] { "Categoria Leggera", "Categoria Intermedia", "Categoria Finale" };
    private bool IsExiting;

    public override void SetDataForUI(string data)
    {
        LastServerResponse.Data = JsonConvert.DeserializeObject<GymStateResponse>(data);
        StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// Msg lets UpdateUI say why the player is being sent out, and IsExiting keeps a second exit
    /// from starting while one waits on the server.
    /// </summary>
    protected IEnumerator Exit(string Msg = "Sto uscendo, ci vorrà solo un attimo ...")
    {
        if (IsExiting)
            yield break;

        IsExiting = true;

        LoadingPanel.SetVisible(true);
        SetMessage(Msg);

        ServerResponseHolder<GymStateResponse> response = new ServerResponseHolder<GymStateResponse>();
        GymStateRequest request = new GymStateRequest()
        {
            Request = GymStateRequest.RequestEnum.Exit,
            Code = string.Empty,
            Level = -1
        };

        yield return ServerScript.Server.EntityRPC(EntityType, EntityId, request, response);

        // Cleared as soon as the reply arrives, so a failed exit can be retried.
        IsExiting = false;
        // On failure the message stays for four seconds before the loading panel hides, and on
        // success the menu closes.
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
        StartCoroutine(Exit());
    }




    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<GymStateResponse> response = new ServerResponseHolder<GymStateResponse>();


        // Level and Room tell the server which room's state to return, and the instance code is
        // sent as text.
        GymStateRequest request = new GymStateRequest()
        {
            Request = GymStateRequest.RequestEnum.Info,
            Code = string.Empty + InstanceCode,
            Level = Level,
            Room = CurrentRoom
        };

        yield return ServerScript.Server.EntityRPC(EntityType, EntityId, request, response);

        LastServerResponse = response;
    }

    void OnSelectItem(GymStateResponse.TrainersInGym SelectedTrainer)
    {
        // The instance code is copied to the panel before the panel is filled and shown.
        TrainerPanel.InstanceCode = InstanceCode;
        TrainerPanel.Set(EntityType, EntityId, SelectedTrainer, -1);
        TrainerPanel.MenuToggler.SetVisible(true);
    }

    /// <summary>
    /// Used after the final room and after a refused reply, so the message stays readable before
    /// the menu closes.
    /// </summary>
    IEnumerator CloseInSec(int sec)
    {
        yield return new WaitForSeconds(sec);
        MenuToggler.Hide();
    }

    public void GotoNextRoom()
    {
        // Outside the editor, moving on requires the current room's trainer to be beaten.
        if (!Application.isEditor && !CanGoToNextRoom)
        {
            ShowAlert("Non puoi andare avanti in questo momento.", "Attenzione");
            return;
        }
        if (LastServerResponse.Data == null)
            return;
        // At the last room there is no next room, e.g. with 5 enemies and CurrentRoom 5, so the
        // player is congratulated and the menu closes after four seconds.
        if (LastServerResponse.Data.Enemies != null && LastServerResponse.Data.Enemies.Length == CurrentRoom)
        {
            SetMessage("Congratulazioni!\nVerrai portato fuori tra qualche secondo!");
            LoadingPanel.Show();
            StartCoroutine(CloseInSec(4));
            return;
        }
        if (LastServerResponse.Data.Enemies == null)
            return;

        if (LastServerResponse.Data.Enemies.Length == 0)
            return;

        // Advances and redraws from the cached reply, e.g. room 2 of 5 becomes room 3 without a
        // new server request.
        CurrentRoom++;
        UpdateRoomUI();
    }


    /// <summary>
    /// roomIndex is one-based like CurrentRoom, and a missing or failed reply leaves the background
    /// black.
    /// </summary>
    void UpdateBackgroundUI(int roomIndex)
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            UIBackground.color = Color.black;
            return;
        }

        string background = LastServerResponse.Data.Enemies[roomIndex - 1].Battlefield;
        // A room without its own battlefield uses the league's battlefield.
        if (string.IsNullOrEmpty(background))
            background = LastServerResponse.Data.Battlefield;

        UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + background + ".png");
        UIBackground.color = Color.white;
    }

    void UpdateRoomUI()
    {
        ClearRoom();
        UpdateBackgroundUI(CurrentRoom);


        UITitle.text = LastServerResponse.Data.Name;
        // Data.Level from the reply must index LevelsDefinition, so it has to be 0 to 2.
        UILevel.text = LevelsDefinition[LastServerResponse.Data.Level];
        // For example, the third room of five reads "Stanza 3/5".
        UIRoom.text = "Stanza " + CurrentRoom + "/" + LastServerResponse.Data.Enemies.Length;


        int AtLeastOneWinned = 0;


        GymStateResponse.TrainersInGym SelectedTrainer = LastServerResponse.Data.Enemies[CurrentRoom - 1];
        // The room counts as won only when its trainer was beaten and WaitFor is nonzero.
        if (SelectedTrainer.WinnedAgaints && SelectedTrainer.WaitFor != TimeSpan.Zero)
            AtLeastOneWinned++;

        Transform ButtonClone = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
        ButtonClone.GetComponent<TrainerButton>().Set(SelectedTrainer);
        // The lambda captures SelectedTrainer, so the button opens this room's trainer.
        ButtonClone.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            OnSelectItem(SelectedTrainer);
        });


        // On the last room, an enemy Id that starts with "ch-", then the player's identity Id,
        // then "-sin-" makes the text say the player is already champion.
        if (LastServerResponse.Data.Enemies.Length == CurrentRoom)
        {
            if (LastServerResponse.Data.Enemies[CurrentRoom - 1].Id.StartsWith("ch-" + ServerScript.Identity.Id + "-sin-"))
                UIRequestText.text = "Sei tu l'attuale campione di questa Lega!";
            else
                UIRequestText.text = "Sconfiggi il campione!";
        }
        else
            UIRequestText.text = "Sconfiggi il nemico per procedere";

        // Only here is the next button unlocked, and every other case leaves it disabled.
        if (AtLeastOneWinned == 1)
        {
            CanGoToNextRoom = true;
            ButtonNext.interactable = true;
        }
        else
        {
            CanGoToNextRoom = false;
            ButtonNext.interactable = false;
        }
    }




    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new UnityEngine.WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        // Built before the result checks, so the room stays visible behind any exit or alert
        // message; a reply with no enemy for this room (such as a refusal) has no room to build.
        if (LastServerResponse.Data.Enemies != null && LastServerResponse.Data.Enemies.Length >= CurrentRoom)
            UpdateRoomUI();
        

        if (LastServerResponse != null && !LastServerResponse.IsError())
        {
            if (LastServerResponse.Data.Result == GymStateResponse.ResultEnum.OK)
            {
                LoadingPanel.SetVisible(false);
                // ShouldExit 2 shows the exhausted-team message, and any other positive value
                // shows the generic exit message.
                if (LastServerResponse.Data.ShouldExit > 0)
                {

                    if (LastServerResponse.Data.ShouldExit == 1)
                        StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
                    else if (LastServerResponse.Data.ShouldExit == 2)
                        StartCoroutine(Exit("La tua squadra è esausta!\n\nVerrai portato fuori tra qualche secondo!"));                    
                    else
                        StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
                }
                else
                {
                    LoadingPanel.SetVisible(false);
                }
            }
            else
            {
                // Any result other than OK is shown as missing medals, and the menu closes after
                // four seconds.
                SetMessage("Non possiedi ancora le medaglie necessarie per lottare per il titolo di Campione di questa Lega!");
                LoadingPanel.Show();
                StartCoroutine(CloseInSec(4));
            }
        }
        else
        {
            LoadingPanel.SetVisible(false);
        }
    }


    protected override void ClearUI()
    {
        UIBackground.color = Color.black;
        UITitle.text = string.Empty;
        UIRoom.text = string.Empty;
        UILevel.text = string.Empty;

        ClearRoom();
    }


    void ClearRoom()
    {
        // Every rebuild starts locked, so an unlock from a previous room cannot carry over.
        CanGoToNextRoom = false;
        // Each child is detached before Destroy because Unity destroys at the end of the frame,
        // and otherwise childCount would never drop.
        while (Container.childCount > 0)
        {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        ButtonNext.interactable = false;
    }
}
