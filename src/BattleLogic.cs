/*
 * Runs the client side of a turn-based battle scene. On Start the first instance registers itself
 * as Singleton, reads the battle id from player prefs, scopes the chat to that battle and builds a
 * queue of BattleAction steps. Update runs one step at a time as a coroutine and restarts it when
 * it asks for a redo. When a step completes, Update puts it back at the tail and hands its
 * ChainingValue to the new head, so the queue repeats as a turn cycle. Menu setup fills the move,
 * switch and bag buttons from the controlled BattleEntity, and the SetBattleChoice methods and
 * target-selector coroutines write the player's pick into that entity's SelectedChoice. Update
 * also draws the turn countdown from TurnsEndsAt, while BackgroundLoop keeps the realtime client
 * reconnecting.
 */
using BattleLib;
using BattleLib.Remote;
using static BattleLib.Remote.RTEClient;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BattleSystem;
using static BattleSystem.BattleAction;

public class BattleLogic : MonoBehaviour
{
    public Transform CommIcon;
    public Sprite[] GendersIcon;
    public AnimationDatabase AnimationDatabase;
    public SpriteRenderer BackgroundSprite;
    public AudioSource BackgroundMusicSource;
    /// <summary>
    /// Deadline of the current turn in UTC, compared with DateTime.UtcNow in Update;
    /// DateTime.MinValue means no deadline and blanks the countdown label.
    /// </summary>
    public DateTime TurnsEndsAt;


    public ChatController Chat;
    public ChatNotifications ChatNotifications;

    public Transform MovingFastTransform;
    public Transform LeaveButton;
    public GameObject LoadingPanel;

    public void PlayCursor()
    {
        SystemAudio.Instance.PlayCursor();
    }
    public void PlayCancel()
    {
        SystemAudio.Instance.PlayCancel();
    }
    public void PlaySuccess()
    {
        SystemAudio.Instance.PlaySuccess();
    }
    public void PlayError()
    {
        SystemAudio.Instance.PlayBuzzer();
    }

    /// <summary>
    /// Set by the first BattleLogic whose Start runs; the item-button handlers reach the choice
    /// methods through it.
    /// </summary>
    public static BattleLogic Singleton { get; private set; }

    public Text ActionText;
    public GameObject WaitButton;

    public Transform[] EnemyEntities;
    public Transform[] PlayerEntities;
    /// <summary>
    /// The entity the local user chooses for; the choice methods read its BattleEntity, and the
    /// menu setup step does nothing while it is null.
    /// </summary>
    public Transform ControlledPlayer { get; internal set; }

    /// <summary>
    /// Step cycle built by SetupFlow and consumed by Update; completed steps are enqueued again, so
    /// the list is replayed every cycle rather than emptied.
    /// </summary>
    Queue<BattleAction> actions = new Queue<BattleAction>();

    public Transform MenuAzioni;
    public Transform MenuMosse;
    public Transform MenuCambi;
    public Transform MenuCambiScelta;
    public Transform MenuInventario;
    public Transform ResultView;
    public Transform YesNoQuestionTransform;
    public Transform DialogFuga;

    public Transform MenuTargetSelector;
    public UIMoveDetailsMenu MovePreviewBox;

    public Text UITurnEndsAt;

    public Transform MenuTargetSelectorButton;
    public Transform MenuTargetSelectorGroupButton;

    public string CurrentBattle { get; set; }
    public int ServerTurn { get; set; }
    public bool ServerHasChoicedForMe { get; set; }
    public int CurrentTurn { get; set; }
    public int CurrentPhase { get; set; }

    public RTEClientComponent RTE { get; private set; }

    /// <summary>
    /// Step currently running; while it is null, Update dequeues the next step.
    /// </summary>
    BattleAction waitingAction;

    /// <summary>
    /// Stored by OpenSceltaDaSquadra and invoked by SceltaDaSquadra; only the most recent callback
    /// is kept, and it stays stored after being invoked.
    /// </summary>
    Action<int> SceltaSquadraCallback;

    /// <summary>
    /// Shared by both OpenTargetSelector overloads: set true before the menu opens and again by
    /// each target button, then read after the menu closes.
    /// </summary>
    bool _confirmedTarget = false;

    public bool IsMovingFast { get; internal set; } = false;

    /// <summary>
    /// Tick count BackgroundLoop waits for once authenticated; with 6 second ticks, going from 1
    /// back to 30 takes 29 ticks, about 174 seconds between connection checks.
    /// </summary>
    int UpdateInterval = 30;
    /// <summary>
    /// Starts at UpdateInterval in OnEnable, so the first pass of BackgroundLoop with an identity
    /// takes the connection-check branch at once.
    /// </summary>
    int syncTick = 0;
    
    /// <summary>
    /// Stores the flag in PlayerPrefs under battle_movingfast as 1 or 0 and saves immediately,
    /// besides showing or hiding the fast-forward indicator.
    /// </summary>
    public void SetFastFarward(bool fast)
    {
        IsMovingFast = fast;
        MovingFastTransform.gameObject.SetActive(fast);
        PlayerPrefs.SetInt("battle_movingfast", fast ? 1 : 0);
        PlayerPrefs.Save();
    }
    public void ToggleFastFarward() => SetFastFarward(!IsMovingFast);


    /// <summary>
    /// Looks up the realtime client only when RTE is still null and keeps it for later enables.
    /// syncTick is reset here so the connection is checked soon after enabling. The coroutine is
    /// started by name so that OnDisable can stop it by the same name.
    /// </summary>
    void OnEnable()
    {
        if (RTE == null)
        {
            RTE = FindObjectOfType<RTEClientComponent>();
            Debug.Log("RTE trovato");
        }
        syncTick = UpdateInterval;
        RTE.OnConnectionEvent += RTE_OnConnectionEvent;
        this.StartCoroutine("BackgroundLoop");
    }

    private void RTE_OnConnectionEvent(ConnectionEventEnum obj)
    {
    }

    void OnDisable()
    {
        // Stopping the coroutine skips any cleanup inside the loop, so the guard flag is cleared
        // here; otherwise the next OnEnable would start a loop that exits at once.
        this.StopCoroutine("BackgroundLoop");
        IsBackgrounRunning = false;
        RTE.OnConnectionEvent -= RTE_OnConnectionEvent;
    }

    /// <summary>
    /// A second BattleLogic removes only this component, not its GameObject, and skips all setup.
    /// The stored BattleId scopes both the chat channel and the notification filter to
    /// "battle-{id}"; a missing key gives "battle-".
    /// </summary>
    void Start()
    {
        if (Singleton != null)
        {
            Destroy(this);
            return;
        }
        else Singleton = this;

        CurrentBattle = PlayerPrefs.GetString("BattleId", string.Empty);

        Chat.Setup($"battle-{CurrentBattle}", "Scontro");
        ChatNotifications.LimitTo = $"battle-{CurrentBattle}";
        SetupFlow();
    }

    /// <summary>
    /// Touches only children whose name matches their own position (ButtonCambio1 at index 0,
    /// ButtonCambio2 at index 1, and so on), so a child out of order is skipped. Slot i shows
    /// Party[i], and the member whose Id equals EntityID cannot be picked. With disableIf0Hp,
    /// members at 0 HP are disabled too. Buttons past the party size are hidden: a party of 4 hides
    /// ButtonCambio5 onward. Hidden buttons are not reactivated here.
    /// </summary>
    public void SetupMenuCambi(BattleEntity myPlayer, bool disableIf0Hp = false)
    {
        for (int i = 0; i < MenuCambi.childCount; i++)
        {
            Transform button = MenuCambi.GetChild(i);
            if (button.name == "ButtonCambio" + (i + 1))
            {
                if (i < myPlayer.Party.Count)
                {
                    button.GetComponent<ButtonCambio>().SetElement(myPlayer.Party[i]); ;
                    button.GetComponent<Button>().interactable = myPlayer.Party[i].Id != myPlayer.EntityID;

                    if (disableIf0Hp && myPlayer.Party[i].Hp == 0)
                    {
                        button.GetComponent<Button>().interactable = false;
                    }
                }
                else
                    button.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Uses the same name-by-position matching as SetupMenuCambi, but every listed member starts
    /// selectable. When onlyAlive is set, members whose Status is "KO" are disabled; this tests
    /// Status, not Hp. The callback is run later by SceltaDaSquadra with the pressed slot index.
    /// </summary>
    public void OpenSceltaDaSquadra(BattleEntity myPlayer, bool onlyAlive, Action<int> Callback)
    {
        SceltaSquadraCallback = Callback;
        for (int i = 0; i < MenuCambiScelta.childCount; i++)
        {
            Transform button = MenuCambiScelta.GetChild(i);
            if (button.name == "ButtonCambio" + (i + 1))
            {
                if (i < myPlayer.Party.Count)
                {
                    button.GetComponent<ButtonCambio>().SetElement(myPlayer.Party[i]);
                    button.GetComponent<Button>().interactable = true;

                    if(onlyAlive && myPlayer.Party[i].Status=="KO")
                    {
                        button.GetComponent<Button>().interactable = false;
                    }
                }
                else
                    button.gameObject.SetActive(false);
            }
        }

        MenuCambiScelta.gameObject.SetActive(true);
    }
    /// <summary>
    /// Button handler for the party chooser: passes the slot index to the stored callback, then
    /// hides the chooser.
    /// </summary>
    public void SceltaDaSquadra(int Index)
    {
        SceltaSquadraCallback?.Invoke(Index);
        MenuCambiScelta.gameObject.SetActive(false);
    }
    /// <summary>
    /// Rebuilds the bag list. It destroys the existing rows under Scroll View/Viewport/Content,
    /// then instantiates one ScrollViewList prefab row per item in myPlayer.Items. Each row's click
    /// chooses how targets are gathered from the item's TargetType before an item choice is
    /// recorded. Item ids must parse as int; a row with an empty Id only plays the cursor sound.
    /// </summary>
    void SetupMenuInventario(BattleEntity myPlayer)
    {
        Transform contentGo = MenuInventario.Find("Scroll View/Viewport/Content");
        RectTransform content = contentGo.GetComponent<RectTransform>();
        for (int i = 0; i < contentGo.transform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so the children stay in place and the
            // indexes in this loop do not shift.
            if (contentGo.GetChild(i).parent == contentGo)
            {
                UnityEngine.Object.DestroyObject(contentGo.GetChild(i).gameObject);
            }
        }

        ScrollViewList itemListView = MenuInventario.Find("Scroll View").GetComponent<ScrollViewList>();
        foreach (BagItemDescriptor item in myPlayer.Items)
        {
            Transform instance = UnityEngine.Object.Instantiate(itemListView.PrefabInstance, Vector3.zero, Quaternion.identity, contentGo);
            instance.GetComponent<ButtonItem>().SetElement(item);
            // Each lambda captures its own item and myPlayer, so every row acts on its own item
            // after the loop ends.
            instance.GetComponent<Button>().onClick.AddListener(() =>
            {
                SystemAudio.Instance.PlayCursor();
                if (!string.IsNullOrEmpty(item.Id))
                    switch (item.TargetType)
                    {
                        case BagItemDescriptor.TargetTypeEnum.EnemyMonster:
                            // Enemy-targeted items go through the target selector, and the choice
                            // is recorded only when the selector hands back targets.
                            this.StartCoroutine(Singleton.OpenTargetSelector(item.TargetType, (targets) =>
                            {
                                Singleton.SetBattleChoiceAsItem(int.Parse(item.Id), targets);
                            }));
                            break;
                        case BagItemDescriptor.TargetTypeEnum.OwnerTrainer:
                            // Trainer-targeted items use the controlled entity's OwnerID as their
                            // only target.
                            Singleton.SetBattleChoiceAsItem(int.Parse(item.Id), myPlayer.OwnerID);
                            break;
                        case BagItemDescriptor.TargetTypeEnum.OwnedMonster:
                            // Monster-targeted items open the party chooser, which disables KO
                            // members when the item's OnlyAlive is set; the picked slot's Id
                            // becomes the target.
                            Singleton.OpenSceltaDaSquadra(myPlayer, item.OnlyAlive, (int slot) =>
                            {
                                Singleton.SetBattleChoiceAsItem(int.Parse(item.Id), myPlayer.Party[slot].Id);
                            });
                            break;
                        case BagItemDescriptor.TargetTypeEnum.OwnedSquad:
                            Singleton.SetBattleChoiceAsItem(int.Parse(item.Id), myPlayer.OwnerID);
                            break;
                        case BagItemDescriptor.TargetTypeEnum.None:
                            // With no ids passed, params gives Targets an empty array.
                            Singleton.SetBattleChoiceAsItem(int.Parse(item.Id));
                            break;
                    }
            });
        }
    }

    public void SetBattleBackground(string background)
    {
        // The name becomes a path under Battlebacks: "forest" loads Battlebacks/forest.png.
        BackgroundSprite.sprite = GameResources.Load<Sprite>($"Battlebacks/{background}.png");
    }

    public void SetBackgroundMusic(int index)
    {
        // If the playing clip's name already ends with Battle{index}, the track keeps playing
        // instead of restarting; otherwise Audio/BGM/Battle{index}.ogg is loaded and looped.
        if (BackgroundMusicSource.clip != null && BackgroundMusicSource.clip.name.EndsWith($"Battle{index}"))
            return;
        BackgroundMusicSource.clip = GameResources.Load<AudioClip>($"Audio/BGM/Battle{index}.ogg");
        BackgroundMusicSource.loop = true;
        BackgroundMusicSource.Play();
    }

    public void SetTurnsEndsAt(DateTime? turnsEnd)
    {
        // A null deadline is stored as DateTime.MinValue, which Update and IsTimeExpired read as
        // "no time limit".
        if (turnsEnd == null)
        {
            TurnsEndsAt = DateTime.MinValue;
            return;
        }

        TurnsEndsAt = turnsEnd.Value;
    }

    /// <summary>
    /// Builds the step cycle: a server sync, the first turn entry, a send-out for every enemy and
    /// then every player slot, a menu refresh, the wait for a choice, hiding all menus, and the
    /// turn results. Update puts every completed step back at the tail, so this whole sequence,
    /// sync and send-outs included, runs again each cycle.
    /// </summary>
    void SetupFlow()
    {
        CurrentTurn = -1;
        actions.Enqueue(new BattleActionSyncStateWithServer(false));
        actions.Enqueue(new BattleActionGetTurnResultEntry(0));


        foreach (var enemy in EnemyEntities)
        {
            actions.Enqueue(new BattleActionSendOut()
            {
                Player = enemy
            });
        }

        foreach (var player in PlayerEntities)
        {
            actions.Enqueue(new BattleActionSendOut()
            {
                Player = player
            });
        }


        // Refreshes the switch, bag and move menus from the controlled entity on every cycle, just
        // before the wait-for-choice step, so PP and party changes from the last turn show up.
        actions.Enqueue(new BattleActionDelegate(
            (action) =>
            {
                if (ControlledPlayer == null) return;

                var myPlayer = ControlledPlayer.GetComponent<BattleEntity>();

                SetupMenuCambi(myPlayer);
                SetupMenuInventario(myPlayer);


                // Counts moves that still have PP; when none do, only the MoveButtonScontro
                // fallback is shown, which SetBattleChoiceAsMove handles as index 0.
                int canMove = 0;
                for (int i = 0; i < MenuMosse.childCount; i++)
                {
                    Transform button = MenuMosse.GetChild(i);
                    if (button.name == "MoveButton" + (i + 1))
                    {
                        if (i < myPlayer.Moves.Count)
                        {
                            button.Find("Name").GetComponent<Text>().text = myPlayer.Moves[i].DisplayName;
                            button.Find("PP").GetComponent<Text>().text = $"PP {myPlayer.Moves[i].PP}/{myPlayer.Moves[i].PPMax}";

                            // A move shows up to four type badges named Type1 to Type4. A badge
                            // missing from the prefab is skipped, and badges past the move's type
                            // count are hidden. A type without a colour string gets a white badge.
                            for (int typeIndex = 0; typeIndex < 4; typeIndex++)
                            {
                                var typeTransform = button.Find("Type" + (typeIndex + 1));
                                if (typeTransform == null) continue;

                                if (typeIndex < myPlayer.Moves[i].Types.Length)
                                {
                                    typeTransform.Find("Text").GetComponent<Text>().text = myPlayer.Moves[i].Types[typeIndex].Name;
                                    if (!string.IsNullOrEmpty(myPlayer.Moves[i].Types[typeIndex].Color))
                                    {
                                        Color color;
                                        ColorUtility.TryParseHtmlString(myPlayer.Moves[i].Types[typeIndex].Color, out color);
                                        typeTransform.GetComponent<Image>().color = color;
                                    }
                                    else
                                    {
                                        typeTransform.GetComponent<Image>().color = Color.white;
                                    }
                                    typeTransform.gameObject.SetActive(true);
                                }
                                else
                                {
                                    typeTransform.gameObject.SetActive(false);
                                }

                            }

                            button.gameObject.SetActive(true);
                            // A move with 0 PP stays visible but cannot be pressed.
                            button.GetComponent<Button>().interactable = myPlayer.Moves[i].PP > 0;

                            if (button.GetComponent<Button>().interactable)
                            {
                                canMove++;
                            }
                        }
                        else
                        {
                            button.gameObject.SetActive(false);
                        }
                    }
                }

                MenuMosse.Find("MoveButtonScontro").gameObject.SetActive(canMove == 0);
                
            }));

        
        // Once this step finishes, the following togglers hide the flee dialog and every battle
        // menu before the turn results are fetched.
        actions.Enqueue(new BattleActionWaitChoice());

        actions.Enqueue(new BattleActionObjectToggler(DialogFuga, false));
        actions.Enqueue(new BattleActionObjectToggler(MenuAzioni, false));
        actions.Enqueue(new BattleActionObjectToggler(MenuInventario, false));
        actions.Enqueue(new BattleActionObjectToggler(MenuMosse, false));
        actions.Enqueue(new BattleActionObjectToggler(MenuCambi, false));
        actions.Enqueue(new BattleActionGetTurnResult(0));
        actions.Enqueue(new BattleActionGetTurnResult(3));
        actions.Enqueue(new BattleActionCheckChange(MenuCambi));
        actions.Enqueue(new BattleActionGetTurnResult(1));

    }

    /// <summary>
    /// Reads the label that Update writes instead of comparing times, so it becomes true only after
    /// Update has shown "--" and only while the label is enabled; it is always false with no
    /// deadline.
    /// </summary>
    public bool IsTimeExpired()
    {
        if (TurnsEndsAt == DateTime.MinValue) return false;
        if (!UITurnEndsAt.enabled) return false;
        return UITurnEndsAt.text == "--";
    }

    // Update is called once per frame
    void Update()
    {
        if (UITurnEndsAt != null)
        {
            if (TurnsEndsAt == DateTime.MinValue)
            {
                UITurnEndsAt.text = string.Empty;
            }
            else if (DateTime.UtcNow >= TurnsEndsAt)
            {
                UITurnEndsAt.text = "--";
            }
            else
            {
                var diff = TurnsEndsAt - DateTime.UtcNow;
                if (diff <= TimeSpan.FromSeconds(0))
                {
                    UITurnEndsAt.text = "--";
                }
                else
                {
                    // Uses the Minutes and Seconds parts of the remaining time: 95 seconds left
                    // shows "01:35".
                    UITurnEndsAt.text = string.Format("{0:00}:{1:00}", diff.Minutes, diff.Seconds);
                }
            }
        }

        // Only one step is active at a time; the next one is taken on a later frame, after this
        // one is cleared.
        if (waitingAction == null)
        {
            if (actions.Count > 0)
            {
                waitingAction = actions.Dequeue();
                // Reset runs before every start, because steps are reused each cycle and must not
                // keep last cycle's state.
                waitingAction.Reset();
                this.StartCoroutine(waitingAction.Activated());
            }
            else ActionText.text = "Attendere... ";
        }
        else
        {
            waitingAction.Update();
            // A step asking for a redo is restarted in place and keeps its turn, without going
            // back through the queue.
            if (waitingAction.NeedRedo)
            {
                waitingAction.Reset();
                Debug.Log($"FASE INIZIATA {waitingAction.GetType().Name}");
                this.StartCoroutine(waitingAction.Activated());
            }
            else if (waitingAction.IsCompleted)
            {
                // Putting the step back at the tail is what makes SetupFlow's list loop; nothing
                // in this class ever removes a step for good.
                actions.Enqueue(waitingAction);

                if (actions.Count > 0)
                {
                    // The finished step's ChainingValue goes to whatever now heads the queue.
                    // After the enqueue above the queue is never empty here, and with a single
                    // step the value is handed back to that same step.
                    actions.Peek().ChainingValue = waitingAction.ChainingValue;
                }
                waitingAction = null;
            }
        }
    }

    public List<Transform> EntitiesTransform()
    {
        // Returns a new list on each call: enemies first, then players, each in inspector array
        // order.
        var list = new List<Transform>();
        list.AddRange(EnemyEntities);
        list.AddRange(PlayerEntities);
        return list;
    }

    /// <summary>
    /// Item version of the target picker. It clears the old buttons, collects candidate entities by
    /// TargetType, gives each living candidate a button, and then waits until the menu is hidden.
    /// Callback runs only if a target was confirmed and at least one id was gathered. No case here
    /// fills groupDescription or pre-selects targets, so for other target types the group button
    /// has empty text and Callback is not invoked.
    /// </summary>
    public IEnumerator OpenTargetSelector(BagItemDescriptor.TargetTypeEnum TargetType, Action<string[]> Callback)
    {

        MovePreviewBox.gameObject.SetActive(false);

        Transform container = MenuTargetSelector.Find("ContainerTarget");
        while (container.childCount > 0)
        {
            Transform child = container.GetChild(0);
            // Detaching the child first makes childCount drop at once; Destroy is deferred, so
            // without this the while loop would keep finding the same child.
            child.parent = null;
            UnityEngine.Object.DestroyObject(child.gameObject);
        }

        var possibileTargets = new List<Transform>();
        var SelectedTarget = new List<string>();
        string groupDescription = string.Empty;

        switch (TargetType)
        {
            case BagItemDescriptor.TargetTypeEnum.OwnerTrainer:
                foreach (Transform t in PlayerEntities)
                {
                    if (ControlledPlayer.GetComponent<BattleEntity>().OwnerID == t.GetComponent<BattleEntity>().OwnerID)
                        possibileTargets.Add(t);
                }
                break;
            case BagItemDescriptor.TargetTypeEnum.EnemyMonster:
                foreach (Transform t in EnemyEntities)
                {
                    possibileTargets.Add(t);
                }
                break;
            case BagItemDescriptor.TargetTypeEnum.OwnedSquad:
                foreach (Transform t in PlayerEntities)
                {
                    possibileTargets.Add(t);
                }
                break;
        }

        if (possibileTargets.Count > 0)
        {
            foreach (Transform t in possibileTargets)
            {
                BattleEntity possibileTarget = t.GetComponent<BattleEntity>();
                // Entities at 0 HP get no button; if every candidate is at 0 HP, the menu opens
                // with no buttons.
                if (possibileTarget.Hp == 0) continue;
                Transform instended = Instantiate(MenuTargetSelectorButton, container);
                ButtonBattleTarget buttonTarget = instended.GetComponent<ButtonBattleTarget>();
                buttonTarget.SetElement(new PartyElementDescriptor()
                {
                    Id = possibileTarget.OwnerID,
                    DisplayName = possibileTarget.DisplayName,
                    Hp = (int)possibileTarget.Hp,
                    MaxHp = (int)possibileTarget.MaxHp,
                    Exp = 0,
                    Level = possibileTarget.Level,
                    SpriteIndex = possibileTarget.SpriteIndex,
                }, possibileTarget.OwnerID);
                instended.GetComponent<Button>().onClick.AddListener(() =>
                {
                    SystemAudio.Instance.PlayCursor();

                    ConfirmTarget(true);
                    // Adds the ids held by the pressed button's ButtonBattleTarget, which
                    // SetElement filled with the entity's OwnerID.
                    SelectedTarget.AddRange(instended.GetComponent<ButtonBattleTarget>().Targets);
                    MenuTargetSelector.gameObject.SetActive(false);


                });
            }

            // The flag is already true when the menu opens, so once the menu closes, the outcome
            // depends only on whether any ids were gathered.
            ConfirmTarget(true);
            MenuTargetSelector.gameObject.SetActive(true);

            // Resumes when anything deactivates MenuTargetSelector, the button handlers included.
            yield return new WaitUntil(() => !MenuTargetSelector.gameObject.activeSelf);

        }
        else
        {
            Transform instended = Instantiate(MenuTargetSelectorGroupButton, container);
            Text instendedText = instended.GetComponentInChildren<Text>(true);
            instendedText.text = groupDescription;
            instended.GetComponent<Button>().onClick.AddListener(() =>
            {
                SystemAudio.Instance.PlayCursor();

                ConfirmTarget(true);
                MenuTargetSelector.gameObject.SetActive(false);

            });

            MenuTargetSelector.gameObject.SetActive(true);

            yield return new WaitUntil(() => !MenuTargetSelector.gameObject.activeSelf);
        }

        // Count is tested before empty ids are filtered out, so a list holding only empty ids
        // reaches Callback as an empty array.
        if (_confirmedTarget && SelectedTarget.Count > 0)
        {
            BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();

            for (int i = 0; i < SelectedTarget.Count; i++)
            {
                if (string.IsNullOrEmpty(SelectedTarget[i]))
                {
                    // After RemoveAt, i-- re-checks the item that moved into this index:
                    // ["a","","","b"] becomes ["a","b"].
                    SelectedTarget.RemoveAt(i);
                    i--;
                }
            }
            Callback(SelectedTarget.ToArray());
        }

    }
    /// <summary>
    /// Move version of the picker. A null descriptor hides the preview; otherwise the preview is
    /// built from the move and its first type, so Types must not be empty. Single-target kinds get
    /// one button per living candidate. Group kinds pre-fill SelectedTarget and show one button
    /// labelled with groupDescription. On confirmation it writes a Type 1 choice to the controlled
    /// entity instead of calling a callback.
    /// </summary>
    public IEnumerator OpenTargetSelector(int Index, MoveDescriptor moveDescriptor, BattleLib.Core.Move.TargetEnum TargetType)
    {

        if (moveDescriptor == null)
        {
            MovePreviewBox.gameObject.SetActive(false);
        }
        else
        {
            MovePreviewBox.SetMove(new BattleLib.Core.Move()
            {
                Category = moveDescriptor.Category,
                Name = moveDescriptor.DisplayName,
                Power = moveDescriptor.Power,
                Pp = moveDescriptor.PP,
                MaxPP = moveDescriptor.PPMax,
                Accurancy = moveDescriptor.Accurancy,
                Description = moveDescriptor.Description,
                Element = new BattleLib.Core.Element()
                {
                    Name = moveDescriptor.Types[0].Name,
                    ColorHex = moveDescriptor.Types[0].Color,
                }
            });
        }

        Transform container = MenuTargetSelector.Find("ContainerTarget");
        while (container.childCount > 0)
        {
            Transform child = container.GetChild(0);
            child.parent = null;
            UnityEngine.Object.DestroyObject(child.gameObject);
        }

        var possibileTargets = new List<Transform>();
        var SelectedTarget = new List<string>();
        string groupDescription = string.Empty;

        switch (TargetType)
        {
            // User lists every player slot that shares the controlled entity's OwnerID, so it can
            // offer more than one button.
            case BattleLib.Core.Move.TargetEnum.User:
                foreach (Transform t in PlayerEntities)
                {
                    if (ControlledPlayer.GetComponent<BattleEntity>().OwnerID == t.GetComponent<BattleEntity>().OwnerID)
                        possibileTargets.Add(t);
                }
                break;
            case BattleLib.Core.Move.TargetEnum.OneEnemy:
                foreach (Transform t in EnemyEntities)
                {
                    possibileTargets.Add(t);
                }
                break;
            case BattleLib.Core.Move.TargetEnum.OneAlly:
                foreach (Transform t in PlayerEntities)
                {
                    possibileTargets.Add(t);
                }
                break;
            case BattleLib.Core.Move.TargetEnum.AllAllies:
                groupDescription = "Tutti i tuoi alleati";
                foreach (Transform t in PlayerEntities)
                {
                    SelectedTarget.Add(t.GetComponent<BattleEntity>().OwnerID);
                }
                break;
            case BattleLib.Core.Move.TargetEnum.AllEnemies:
                groupDescription = "Tutti i nemici";
                foreach (Transform t in EnemyEntities)
                {
                    SelectedTarget.Add(t.GetComponent<BattleEntity>().OwnerID);
                }
                break;
            // Removes only the first match of the controlled entity's OwnerID: with enemies e1, e2
            // and players p1, p2, and p1 controlled, the targets are e1, e2, p2.
            case BattleLib.Core.Move.TargetEnum.All:
                groupDescription = "Tutti eccetto l'utilizzatore";
                foreach (Transform t in EnemyEntities)
                {
                    SelectedTarget.Add(t.GetComponent<BattleEntity>().OwnerID);
                }
                foreach (Transform t in PlayerEntities)
                {
                    SelectedTarget.Add(t.GetComponent<BattleEntity>().OwnerID);
                }
                if (Singleton.ControlledPlayer != null)
                {
                    SelectedTarget.Remove(Singleton.ControlledPlayer.GetComponent<BattleEntity>().OwnerID);
                }
                break;
        }



        if (possibileTargets.Count > 0)
        {
            foreach (Transform t in possibileTargets)
            {
                BattleEntity possibileTarget = t.GetComponent<BattleEntity>();
                if (possibileTarget.Hp == 0) continue;
                Transform instended = Instantiate(MenuTargetSelectorButton, container);
                ButtonBattleTarget buttonTarget = instended.GetComponent<ButtonBattleTarget>();
                buttonTarget.SetElement(new PartyElementDescriptor()
                {
                    Id = possibileTarget.OwnerID,
                    DisplayName = possibileTarget.DisplayName,
                    Hp = (int)possibileTarget.Hp,
                    MaxHp = (int)possibileTarget.MaxHp,
                    Exp = 0,
                    Level = possibileTarget.Level,
                    SpriteIndex = possibileTarget.SpriteIndex,
                }, possibileTarget.OwnerID);
                instended.GetComponent<Button>().onClick.AddListener(() =>
                {
                    SystemAudio.Instance.PlayCursor();
                    
                    ConfirmTarget(true);
                    SelectedTarget.AddRange(instended.GetComponent<ButtonBattleTarget>().Targets);
                    MenuTargetSelector.gameObject.SetActive(false);


                });
            }

            ConfirmTarget(true);
            MenuTargetSelector.gameObject.SetActive(true);

            yield return new WaitUntil(() => !MenuTargetSelector.gameObject.activeSelf);

        }
        else
        {
            // Group targets were gathered before the menu opened, and HP is not checked on this
            // path; pressing the button only confirms them.
            Transform instended = Instantiate(MenuTargetSelectorGroupButton, container);
            Text instendedText = instended.GetComponentInChildren<Text>(true);
            instendedText.text = groupDescription;
            instended.GetComponent<Button>().onClick.AddListener(() =>
            {
                SystemAudio.Instance.PlayCursor();

                ConfirmTarget(true);
                MenuTargetSelector.gameObject.SetActive(false);

            });

            MenuTargetSelector.gameObject.SetActive(true);

            yield return new WaitUntil(() => !MenuTargetSelector.gameObject.activeSelf);
        }

        if (_confirmedTarget && SelectedTarget.Count > 0)
        {
            BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();

            for (int i = 0; i < SelectedTarget.Count; i++)
            {
                if (string.IsNullOrEmpty(SelectedTarget[i]))
                {
                    SelectedTarget.RemoveAt(i);
                    i--;
                }
            }

            Debug.Log($"Targets: {string.Join(" ", SelectedTarget.ToArray())}");


            // Index 0 is the fallback move and is recorded without a PP check. Any other index
            // checks Moves[Index - 1] (Index 2 checks Moves[1]) and writes no choice if that move
            // has no PP left.
            if (Index == 0)
            {
                entity.SelectedChoice = new BattleEntity.Choice() { Type = 1, Value = 0, Targets = SelectedTarget.ToArray() };
                yield break;
            }

            if (entity.Moves[Index - 1].PP > 0)
            {
                entity.SelectedChoice = new BattleEntity.Choice() { Type = 1, Value = Index, Targets = SelectedTarget.ToArray() };
            }

        }
    }


    /// <summary>
    /// Lets the UI set the flag that both selectors read once their menu has closed; a false value
    /// there makes the selector drop its result.
    /// </summary>
    public void ConfirmTarget(bool v)
    {
        _confirmedTarget = v;
    }

    /// <summary>
    /// Index 0 builds a descriptor for the fallback move Scontro (power 50, physical, one Normale
    /// type) only to fill the preview, and always targets one enemy. Index 1 and up map to
    /// Moves[index - 1], whose TargetType is cast through int to TargetEnum, so the two enums must
    /// keep matching values. The choice itself is written later by the selector coroutine.
    /// </summary>
    public void SetBattleChoiceAsMove(int index)
    {

        BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();

        if (index == 0)
        {

            MoveDescriptor moveDescriptor = new MoveDescriptor()
            {
                DisplayName = "Scontro",
                Power = 50,
                Accurancy = 0,
                PP = 0,
                PPMax = 0,
                Description = "Mossa da usare solo in caso estremo, quando non si hanno più PP. Danneggia anche chi la usa.",
                Category = BattleLib.Core.Move.CategoryEnum.Physical,
                TargetType = 0,
                Types = new MoveDescriptor.TypeDescriptor[]{
                        new MoveDescriptor.TypeDescriptor()
                        {
                            Color = "#8B8B5A",
                            Name = "Normale"
                        }
                    }
            };


            this.StartCoroutine(OpenTargetSelector(index, moveDescriptor, BattleLib.Core.Move.TargetEnum.OneEnemy));
            return;
        }



        this.StartCoroutine(OpenTargetSelector(index, entity.Moves[index - 1], (BattleLib.Core.Move.TargetEnum)(int)entity.Moves[index - 1].TargetType));
    }
    public void SetBattleChoiceAsEscape(int index)
    {
        BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();
        // An escape choice is Type 4, with Value 0 and no targets.
        entity.SelectedChoice = new BattleEntity.Choice() { Type = 4, Value = 0, Targets = null };
    }
    public void SetBattleChoiceAsItem(int itemId, params string[] Targets)
    {
        BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();
        // An item choice is Type 2 with the item id as Value; Targets is empty when no ids are
        // passed.
        entity.SelectedChoice = new BattleEntity.Choice() { Type = 2, Value = itemId, Targets = Targets };
    }
    public void SetBattleChoiceAsChange(int index)
    {
        BattleEntity entity = ControlledPlayer.GetComponent<BattleEntity>();
        // Party slots at 0 HP or below are refused without any feedback; otherwise the choice is
        // Type 3 with the slot index as Value. The index must lie inside Party.
        if (entity.Party[index].Hp <= 0) return;
        entity.SelectedChoice = new BattleEntity.Choice() { Type = 3, Value = index, Targets = null };
    }

    public void CloseBattle()
    {
        Globals.LeaveBattle();
    }

    public void LeaveFeedback()
    {

        HockeyAppAndroid.ShowFeedbackForm();
    }

    /// <summary>
    /// Keeps a second copy of BackgroundLoop from running. It is set when the loop starts and
    /// cleared only in OnDisable, because the loop has no exit of its own.
    /// </summary>
    bool IsBackgrounRunning =false;
    /// <summary>
    /// Keeps the realtime client connected. It waits for a server and an identity, then retries
    /// Reconnect whenever the client state is Disconnected.
    /// </summary>
    System.Collections.IEnumerator BackgroundLoop()
    {
        if (IsBackgrounRunning)
            yield break;

        IsBackgrounRunning = true;

        if (ServerScript.Server == null)
            yield return new WaitUntil(() => ServerScript.Server != null);

        // ApiHost is set once for each start of the loop, after a server exists, and is not
        // refreshed inside the loop.
        RTE.ApiHost = ServerScript.Server.GetServerAddress();

        while (true)
        {
            Debug.Log("BackgroundLoop checking identity...");
            // Without an identity, the loop polls every 3 seconds and leaves syncTick unchanged.
            if (ServerScript.Identity == null)
            {
                yield return new WaitForSeconds(3f);
                continue;
            }

            // Below Authenticated, this branch is taken whenever syncTick is positive and divisible
            // by 3. Once Authenticated, it is taken only after syncTick reaches UpdateInterval.
            if (syncTick >= UpdateInterval || (RTE.CurrentState < ConnectionEventEnum.Authenticated && syncTick > 0 && syncTick % 3 == 0))
            {
                // Wraps modulo UpdateInterval: 30 becomes 1, so the authenticated path waits out
                // 29 more ticks. Below Authenticated, 3 becomes 4, and the branch comes back at 6,
                // after two 6 second ticks plus this 2 second pause, about 14 seconds.
                syncTick = (syncTick + 1) % UpdateInterval;
                if (RTE.CurrentState == ConnectionEventEnum.Disconnected)
                {
                    RTE.Reconnect();
                }

                yield return new WaitForSeconds(2f);
            }
            else
            {
                yield return new WaitForSeconds(6f);
                // Counts only after the 6 second wait, so each tick stands for at least 6 seconds
                // of polling.
                syncTick++;
            }



        }
    }
}
