/*
 * Runs a multi-room dungeon session through server RPCs on one entity. It requests the room state
 * with Info, lists the returned doors as buttons, sends Move when the player confirms a door, and
 * sends Exit when leaving. Responses are stored in LastServerResponse, which UpdateUI reads to
 * rebuild the doors, to open the dungeon sub-controller when the room type changes, and to start
 * an exit when the server sets ShouldExit. The sub-controller's own RPCs go through a nested
 * handler that wraps them in Action requests and passes each reply back into NewStateHandle, so
 * both screens refresh from one server call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using BattleClient.Remote;
using static ServerScript;
using BattleLib.Protocol.RPC;
using BattleLib.Protocol.Game;
using System;
using UnityEngine.Events;

public class MenuMultiRoomDungeon : BasicController
{
    /// <summary>
    /// Latest server state. UpdateData, a successful OpenDoor and NewStateHandle replace it, and
    /// UpdateUI reads it. SetDataForUI only overwrites its Data, so a holder must already be
    /// assigned.
    /// </summary>
    ServerResponseHolder<MultiRoomDungeonProtocolResponse> LastServerResponse;

    public UnityEvent OnDoorSelected;
    public Transform DoorItemPrefab;
    public Transform DoorContainer;

    /// <summary>
    /// Sent as text in the Code field of every request and handed to the nested handler; for
    /// example 42 becomes "42".
    /// </summary>
    public long InstanceCode;

    public MenuDungeonController DungeonUI;

    /// <summary>
    /// Room type for which DungeonUI was last opened. Open resets it to null so the next UpdateUI
    /// reopens the sub-controller even if the type is unchanged.
    /// </summary>
    public string LastActiveRoomType { get; private set; }
    public string EntityId { get; set; }
    public string EntityType { get; set; }

    /// <summary>
    /// Re-entry guards that keep a second Exit or Move from starting while one is waiting on the
    /// server.
    /// </summary>
    bool IsExiting = false;
    bool isOpeningDoor = false;
    /// <summary>
    /// Keeps the holder's error state and replaces only its Data with the pushed JSON before
    /// redrawing.
    /// </summary>
    public override void SetDataForUI(string data)
    {
        LastServerResponse.Data = JsonConvert.DeserializeObject<MultiRoomDungeonProtocolResponse>(data);
        StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// On an RPC error it shows a message for 4 seconds and hides only the loading panel, which
    /// leaves the menu open for a retry. On success it waits 4 seconds and then hides the whole
    /// menu.
    /// </summary>
    protected IEnumerator Exit(string Msg = "Sto uscendo, ci vorrà solo un attimo ...")
    {

        if (IsExiting)
        {
            yield break;
        }
        IsExiting = true;
        LoadingPanel.SetVisible(true);
        SetMessage(Msg);

        ServerResponseHolder<MultiRoomDungeonProtocolResponse> response = new ServerResponseHolder<MultiRoomDungeonProtocolResponse>();
        MultiRoomDungeonProtocolRequest request = new MultiRoomDungeonProtocolRequest
        {
            Request = MultiRoomDungeonProtocolRequest.RequestEnum.Exit,
            Code = InstanceCode + string.Empty
        };

        yield return ServerScript.Server.EntityRPC<MultiRoomDungeonProtocolResponse>(EntityType, EntityId, request, response);
        // The guard is cleared as soon as the reply arrives, so another exit can start during the
        // following 4-second wait.
        IsExiting = false;

        if (response.IsError())
        {
            SetMessage("Non riesco a contattare il server per uscire da questo edificio. Riprova!");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else
        {
            yield return new WaitForSeconds(4);
            MenuToggler.Hide();
        }
        IsExiting = false;
    }

    /// <summary>
    /// Entry point for the door prompts: plays the cursor sound, then runs OpenDoor as a coroutine.
    /// </summary>
    public void TryOpenDoor(string DoorId, bool checkAnimation, string Action)
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(OpenDoor(DoorId, checkAnimation, Action));
    }
    protected IEnumerator OpenDoor(string DoorId, bool checkAnimation, string Action)
    {
        if (isOpeningDoor)
        {
            yield break;
        }

        isOpeningDoor = true;
        LoadingPanel.SetVisible(true);
        SetMessage("Attendere ...");

        ServerResponseHolder<MultiRoomDungeonProtocolResponse> response = new ServerResponseHolder<MultiRoomDungeonProtocolResponse>();
        MultiRoomDungeonProtocolRequest request = new MultiRoomDungeonProtocolRequest
        {
            Request = MultiRoomDungeonProtocolRequest.RequestEnum.Move,
            Code = InstanceCode + string.Empty,
            DoorId = DoorId
        };

        yield return ServerScript.Server.EntityRPC<MultiRoomDungeonProtocolResponse>(EntityType, EntityId, request, response);
        isOpeningDoor = false;

        if (response.IsError())
        {
            SetMessage("Si è verificato un errore durante lo spostamento, riprova!");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else
        {
            // Only a response without an error replaces the shared state, so after a network error
            // UpdateUI still has the previous door list.
            LastServerResponse = response;
            // OK redraws and may run the door's action; Fail shows an alert; RecoverableError asks
            // the base class to refresh; any other code waits 4 seconds and then exits.
            if (response.Data.ResultCode == MultiRoomDungeonProtocolResponse.ResultCodeEnum.OK)
            {
                LoadingPanel.SetVisible(false);
                OnDoorSelected.Invoke();

                // The cut alert needs the locked-door path, because only that path passes
                // checkAnimation true, and an Action that starts with "{". For example,
                // {"a":"cut","name":"X"} shows "X usa taglio ...". A plain Action such as "exit"
                // skips JSON parsing.
                if (checkAnimation && !string.IsNullOrEmpty(Action) && Action.StartsWith("{"))
                {
                    Dictionary<string, string> jsonAction = JsonConvert.DeserializeObject<Dictionary<string, string>>(Action);
                    String actionName;
                    if (jsonAction.TryGetValue("a", out actionName))
                    {
                        // A JSON null for "a" takes no action.
                        if (actionName == null)
                        {
                            // do nothing
                        }
                        else if (actionName == "cut")
                        {
                            yield return MakeCutAnimation(jsonAction);
                        }
                    }
                }

                // The sub-controller gets the raw RoomsData string before this menu rebuilds its
                // own doors.
                DungeonUI.SetDataForUI(response.Data.RoomsData);
                yield return UpdateUI();

                // Plain-string actions run after the redraw. "ad-exit" shows a rewarded ad through
                // the AdController on this GameObject, and "exit" leaves. A JSON action never
                // matches either one.
                if (string.IsNullOrEmpty(Action) == false)
                {
                    if (Action == "ad-exit")
                    {
                        GetComponent<AdController>().ShowRewardedAd();
                    }
                    else if (Action == "exit")
                    {
                        TryExit();
                    }
                }
            }
            else if (response.Data.ResultCode == MultiRoomDungeonProtocolResponse.ResultCodeEnum.Fail)
            {
                LoadingPanel.SetVisible(false);
                ShowAlert("Non puoi ancora prendere questo percorso.", "Attenzione");
            }
            else if (response.Data.ResultCode == MultiRoomDungeonProtocolResponse.ResultCodeEnum.RecoverableError)
            {
                // The loading panel stays up here; the base class refresh takes over with a
                // waiting message.
                RequestRefresh("Attendere ... ");
            }
            else
            {
                SetMessage("Si è verificato un errore grave, verrai portato fuori tra qualche secondo!");
                yield return new WaitForSeconds(4);

                // Exit adds its own 4-second wait, so on success about 8 seconds pass before the
                // menu hides.
                yield return Exit("Sto uscendo, ci vorrà solo un attimo ...");
            }
        }
    }

    /// <summary>
    /// Expects a "name" key, because the dictionary indexer throws if it is missing.
    /// </summary>
    private IEnumerator MakeCutAnimation(Dictionary<string, string> jsonAction)
    {
        ShowAlert(jsonAction["name"] + " usa taglio e libera il passaggio", "Informazione");
        yield break;
    }

    public void TryExit()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(Exit());
    }

    /// <summary>
    /// Asks for confirmation; only the "Esci" answer starts the exit.
    /// </summary>
    public void ShowAdForexit()
    {
        QuestionController.Set("Sei sicuro di voler uscire?", "Uscita sicura", new string[] { "Esci", "Annulla" },
        (d) =>
        {
            if (d == "Esci")
            {
                TryExit();
            }
        });
        QuestionController.Show();
    }
    /// <summary>
    /// Exits whatever the ad's result was.
    /// </summary>
    public void OnAdResult(ShowResult result)
    {
        TryExit();
    }

    /// <summary>
    /// Fetches the current state with an Info request. The holder is stored even on error so that
    /// UpdateUI can report it. The loading panel stays visible until UpdateUI hides it.
    /// </summary>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<MultiRoomDungeonProtocolResponse> response = new ServerResponseHolder<MultiRoomDungeonProtocolResponse>();
        MultiRoomDungeonProtocolRequest request = new MultiRoomDungeonProtocolRequest
        {
            Request = MultiRoomDungeonProtocolRequest.RequestEnum.Info,
            Code = string.Empty + InstanceCode
        };

        yield return ServerScript.Server.EntityRPC<MultiRoomDungeonProtocolResponse>(EntityType, EntityId, request, response);
        LastServerResponse = response;
    }


    /// <summary>
    /// Waits the given number of seconds, then hides the menu.
    /// </summary>
    private IEnumerator CloseInSec(int sec)
    {
        yield return new WaitForSeconds(sec);

        MenuToggler.Hide();
    }

    public override void Open()
    {
        // Forces UpdateUI to reopen DungeonUI on the first state after opening.
        LastActiveRoomType = null;
        base.Open();
    }

    internal override void OnEnable()
    {
        // Clears overlays that may still be showing from another menu before the base enable logic
        // runs.
        LoadingPanel.Hide();
        AlertController.Hide();
        QuestionController.Hide();

        base.OnEnable();
    }
    internal override void OnDisable()
    {
        // Closing this menu also closes the dungeon sub-controller and detaches its RPC handler,
        // so its calls no longer route through this instance.
        HideController(DungeonUI);

        base.OnDisable();
    }
    private void HideController(BasicController controller)
    {
        controller.MenuToggler.Hide();
        if (controller is IEntityRPCController)
        {
            (controller as IEntityRPCController).RPCHandler = null;
        }
    }

    protected override IEnumerator UpdateUI()
    {
        // With missing or failed state it shows an error for 4 seconds and then hides the whole
        // menu.
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);

            MenuToggler.SetVisible(false);
            yield break;
        }

        // Cleaning up
        ClearDoors();

        // The foreach variable is fresh on each pass, so every button's listener calls back with
        // its own door.
        foreach (MultiRoomDungeonProtocolResponse.DoorDescriptior e in LastServerResponse.Data.Doors)
        {
            Transform newButton = Instantiate(DoorItemPrefab, DoorContainer.position, Quaternion.identity, DoorContainer);
            newButton.GetComponent<ButtonDoor>().SetElement(e);
            newButton.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
              OnDoorButtonSelected(e);
            });
        }

        // The sub-controller is reopened only when the room type changes, not on every state
        // update of the same type.
        if (LastActiveRoomType != LastServerResponse.Data.RoomsType)
        {
            switch (LastServerResponse.Data.RoomsType)
            {
                // Both spellings are accepted. Any other type leaves DungeonUI untouched but is
                // still recorded below.
                case "Doungeon":
                case "CustomDoungeon":
                case "RandomDoungeon":
                case "Dungeon":
                case "CustomDungeon":
                case "RandomDungeon":
                    {
                        DungeonUI.InstanceCode = InstanceCode;

                        // The sub-controller gets placeholder identity values. Its handler ignores
                        // the identity passed to it and uses this menu's EntityType and EntityId.
                        DungeonUI.EntityId = "fake";
                        DungeonUI.EntityType = "fake";

                        DungeonUI.RPCHandler = new MultiRoomEntityRPCHandler(EntityType,
                          EntityId, string.Empty+InstanceCode, NewStateHandle);
                        DungeonUI.Open();
                        // Calls SetMultivew on DungeonUI's components with "MenuMultiRoomDungeon"
                        // if such a method exists; there is no error if none does.
                        DungeonUI.SendMessage("SetMultivew", GetType().Name, SendMessageOptions.DontRequireReceiver);
                    }
                    break;
                default:
                    break;
            }
            LastActiveRoomType = LastServerResponse.Data.RoomsType;
        }

        if (LastServerResponse != null && !LastServerResponse.IsError())
        {
            // A ShouldExit of 0 or less keeps the player in and hides the loading panel. A value
            // of 2 shows the exhausted-team message, and 1 or any other positive value shows the
            // generic message.
            if (LastServerResponse.Data.ShouldExit > 0)
            {

                if (LastServerResponse.Data.ShouldExit == 1)
                {
                    StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
                }
                else if (LastServerResponse.Data.ShouldExit == 2)
                {
                    StartCoroutine(Exit("La tua squadra è esausta!\n\nVerrai portato fuori tra qualche secondo!"));
                }
                else
                {
                    StartCoroutine(Exit("Verrai portato fuori tra qualche secondo!"));
                }
            }
            else
            {
                LoadingPanel.SetVisible(false);
            }

        }
        else
        {
            LoadingPanel.SetVisible(false);
        }
    }

    /// <summary>
    /// Receives every Action reply from the nested handler, error or not, and redraws. An error
    /// reply therefore makes UpdateUI hide the menu.
    /// </summary>
    private void NewStateHandle(ServerResponseHolder<MultiRoomDungeonProtocolResponse> newState)
    {
        LastServerResponse = newState;
        StartCoroutine(UpdateUI());
    }

    private void OnDoorButtonSelected(MultiRoomDungeonProtocolResponse.DoorDescriptior e)
    {
        // Locked doors use the door's own ActionText as the confirm button and ask for the
        // animation check. Unlocked doors use "Entra" and skip the check. Both pass the door's
        // Action on.
        if (e.IsLocked)
        {
            QuestionController.Set(e.Message, e.Name, new string[] { e.ActionText, "Annulla" }, (c) =>
            {
                if (c == e.ActionText)
                {
                    TryOpenDoor(e.Id, true, e.Action);
                }
            });
            QuestionController.Show();
        }
        else
        {
            QuestionController.Set(e.Message, e.Name, new string[] { "Entra", "Annulla" }, (c) =>
            {
                if (c == "Entra")
                {
                    TryOpenDoor(e.Id, false, e.Action);
                };
            });
            QuestionController.Show();
        }
    }

    protected override void ClearUI()
    {
        ClearDoors();
    }

    private void ClearDoors()
    {
        // Destroy is deferred to the end of the frame, so without SetParent(null) childCount would
        // never drop and this loop would never end.
        while (DoorContainer.childCount > 0)
        {
            Transform toBeDestroyed = DoorContainer.GetChild(0);
            toBeDestroyed.SetParent(null);
            Destroy(toBeDestroyed.gameObject);
        }
    }

    /// <summary>
    /// Lets the sub-controller issue RPCs through this dungeon's entity. Any payload is serialized
    /// into RoomsPacket of an Action request, and the returned RoomsData is deserialized into the
    /// caller's type T.
    /// </summary>
    private class MultiRoomEntityRPCHandler : EntityRPCHandler
    {
        public Action<ServerResponseHolder<MultiRoomDungeonProtocolResponse>> NewStateHandler;

        public MultiRoomEntityRPCHandler(string UseThisEntityType, string UseThisEntityId, string InstanceCode, Action<ServerResponseHolder<MultiRoomDungeonProtocolResponse>> NewStateHandler)
        {
            this.InstanceCode = InstanceCode;
            this.NewStateHandler = NewStateHandler;
            this.UseThisEntityType = UseThisEntityType;
            this.UseThisEntityId = UseThisEntityId;
        }

        public string UseThisEntityType { get; set; }
        public string UseThisEntityId { get; set; }

        public string InstanceCode { get; set; }

        /// <summary>
        /// The EntityType and EntityId arguments are ignored in favour of the stored ones. Error
        /// fields are always copied, but Data is set only on success. NewStateHandler then receives
        /// the outer response in every case, so this menu redraws too.
        /// </summary>
        public override IEnumerator EntityRPC<T>(string EntityType, string EntityId, object data, ServerResponseHolder<T> holder)
        {
            MultiRoomDungeonProtocolRequest request = new MultiRoomDungeonProtocolRequest
            {
                Request = MultiRoomDungeonProtocolRequest.RequestEnum.Action,
                Code = InstanceCode + string.Empty,
                RoomsPacket = JsonConvert.SerializeObject(data)
            };

            ServerResponseHolder<MultiRoomDungeonProtocolResponse> response = new ServerResponseHolder<MultiRoomDungeonProtocolResponse>();
            yield return ServerScript.Server.EntityRPC<MultiRoomDungeonProtocolResponse>(UseThisEntityType, UseThisEntityId, request, response);

            holder.Error = response.Error;
            holder.ErrorCode = response.ErrorCode;

            if (!response.IsError())
            {
                holder.Data = JsonConvert.DeserializeObject<T>(response.Data.RoomsData);
            }

            NewStateHandler(response);
        }
    }
}
