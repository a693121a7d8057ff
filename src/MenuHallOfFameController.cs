/*
 * Shows a hall of fame list for one of three levels, built from a server reply fetched through an
 * entity RPC. UpdateData asks for the whole list using the league's instance code and caches it in
 * LastServerResponse. UpdateUI then reads the entry at index Level to set the name, the background
 * and one row per trainer. ChangeLevel cycles through the cached levels without a new request, and
 * Challenge passes the current Level to the league controller and opens it. Exit asks the server
 * to leave the building and closes the menu on success.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuHallOfFameController : BasicController
{
    public Transform Container;
    public Text UILevel;
    public Text UIName;
    public int Level;
    public Transform ListItemPrefab;
    public Transform NoItemsPrefab;
    public MenuLeagueController LeagueController;
    /// <summary>
    /// Indexed by Level, the same index used on the server's list, so each Level value from 0 to 2
    /// needs an entry in both.
    /// </summary>
    public string[] LevelsDefinition = new string[] { "Categoria Leggera", "Categoria Intermedia", "Categoria Finale" };
    public Image UIBackground;


    /// <summary>
    /// Replaced by UpdateData with each fetched reply, while SetDataForUI only overwrites its Data.
    /// </summary>
    private ServerResponseHolder<List<HallOfFameResponse>> LastServerResponse = new ServerResponseHolder<List<HallOfFameResponse>>();
    /// <summary>
    /// Stops a second Exit coroutine from starting while one is still waiting on the server.
    /// </summary>
    private bool IsExiting;

    public string EntityId
    {
        get;
        set;
    }

    public string EntityType
    {
        get;
        set;
    }



    public override void SetDataForUI(string data)
    {
        // Writes into the cached holder rather than a new one, then rebuilds the UI from it.
        LastServerResponse.Data = JsonConvert.DeserializeObject<List<HallOfFameResponse>>(data);
        StartCoroutine(UpdateUI());
    }


    public void Challenge()
    {
        SystemAudio.Instance.PlayCursor();
        // Level is set before Open so the league view opens on the level shown here.
        LeagueController.Level = Level;
        LeagueController.Open();
    }

    protected IEnumerator Exit()
    {
        if (IsExiting)
            yield break;

        IsExiting = true;

        LoadingPanel.SetVisible(true);
        SetMessage("Sto uscendo, ci vorrà solo un attimo ... ");

        ServerResponseHolder<GymStateResponse> response = new ServerResponseHolder<GymStateResponse>();
        GymStateRequest request = new GymStateRequest()
        {
            Request = GymStateRequest.RequestEnum.Exit,
            Code = string.Empty,
            Level = -1
        };

        yield return ServerScript.Server.EntityRPC(EntityType, EntityId, request, response);

        // Cleared as soon as the reply arrives, so a failed exit can be retried once the message
        // is gone.
        IsExiting = false;
        // On failure the message stays for four seconds before the loading panel hides, and on
        // success the whole menu closes.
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


    public void ChangeLevel()
    {
        // Wraps around the three levels, e.g. Level 2 becomes (2 + 1) % 3 = 0.
        Level = (Level + 1) % 3;
        // Unity destroys objects only at the end of the frame, so each child is detached first to
        // make childCount drop and let the loop end.
        while (Container.childCount > 0)
        {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
        UILevel.text = string.Empty;

        // Stays black until UpdateUI loads the new background and sets the color back to white.
        UIBackground.color = Color.black;

        // Rebuilds from the cached reply, so no new server request is made.
        StartCoroutine(UpdateUI());
    }

    internal override void OnEnable()
    {
        // Clears the previous name before the base enable logic runs.
        UIName.text = string.Empty;
        base.OnEnable();
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<List<HallOfFameResponse>> response = new ServerResponseHolder<List<HallOfFameResponse>>();


        // The instance code is sent as text, e.g. 42 becomes "42".
        GymStateRequest request = new GymStateRequest()
        {
            Request = GymStateRequest.RequestEnum.HallOfFame,
            Code = string.Empty + LeagueController.InstanceCode,
            Level = -1
        };

        yield return ServerScript.Server.EntityRPC(EntityType, EntityId, request, response);

        LastServerResponse = response;
    }

    protected override IEnumerator UpdateUI()
    {
        // On a missing or failed reply, the error message shows for four seconds and then the menu
        // closes.
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new UnityEngine.WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        RectTransform rt = Container.GetComponent<RectTransform>();

        UILevel.text = LevelsDefinition[Level];
        // Assumes the reply has an entry at index Level.
        UIName.text = LastServerResponse.Data[Level].Name;


        // An empty or missing background falls back to "Dungeon2", loaded as
        // "Battlebacks/<name>.png".
        UIBackground.sprite = GameResources.Load<Sprite>("Battlebacks/" + (string.IsNullOrEmpty(LastServerResponse.Data[Level].Background) ? "Dungeon2" : LastServerResponse.Data[Level].Background) + ".png");
        UIBackground.color = Color.white;


        // With no trainers, a single placeholder item is shown instead of rows.
        if (LastServerResponse.Data[Level].Trainers.Length > 0)
        {

            foreach (HallOfFameResponse.Element trainer in LastServerResponse.Data[Level].Trainers)
            {
                Transform ButtonClone = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
                ButtonClone.GetComponent<UIButtonHallOfFameEntry>().Set(trainer.Name, "" + trainer.Level, "" + trainer.Points, trainer.ProfilePic, null);
                ButtonClone.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {

                });
            }
        }
        else
        {
            Instantiate(NoItemsPrefab, Container.position, Quaternion.identity, Container);
        }
        // Reached on both branches, so the loading panel hides once either the list or the
        // placeholder is in place.
        LoadingPanel.SetVisible(false);
    }



    protected override void ClearUI()
    {
        // Uses the same detach-then-destroy loop as ChangeLevel, so the loop ends within the
        // frame.
        while (Container.childCount > 0)
        {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
        UILevel.text = string.Empty;
        UIBackground.color = Color.black;
    }
}
