/*
 * Defines battle steps as coroutines hosted on the BattleLogic singleton: each step's Activated
 * does its UI or network work, then either marks itself completed or asks to be run again, and
 * Reset clears both flags. The base class supplies shared helpers that fade text into the common
 * action label, wait until the wait button is turned off, and toggle the communication icon. The
 * sync step fetches the battle state, puts the user's team on the left, loads both teams into
 * entity slots, finds the entity the user controls and, once the battle is over, fills the result
 * view. The entry step either completes at once after turn 1 or hides every entity and runs the
 * inherited turn-result step.
 */
using System;
using System.Collections;
using BattleServer.Remote.Data;
using UnityEngine;
using UnityEngine.UI;

namespace BattleSystem
{
    public abstract class BattleAction
    {
        /// <summary>
        /// Set only by Completed and cleared only by Reset.
        /// </summary>
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// Set by Redo when a step asks to be repeated, for example after a failed request; cleared
        /// by Reset.
        /// </summary>
        public bool NeedRedo
        {
            get; private set;
        }
        /// <summary>
        /// Read as a bool by the sync step when its CheckLast flag is set.
        /// </summary>
        public object ChainingValue { get; set; }

        protected string MyUserId()
        {
            // The user is identified by the email stored in PlayerPrefs under "MyEmail"; this is
            // compared with OwnerID throughout.
            return PlayerPrefs.GetString("MyEmail");
        }

        protected void Completed()
        {
            // Completing a step also disables the turn deadline display.
            BattleLogic.Singleton.UITurnEndsAt.enabled = false;
            IsCompleted = true;
        }
        protected void Redo()
        {
            NeedRedo = true;
        }
        public virtual void Reset()
        {
            IsCompleted = false;
            NeedRedo = false;
        }
        public abstract IEnumerator Activated();
        public virtual void Update() { }

        public void StartCommunication()
        {
            BattleLogic.Singleton.CommIcon.gameObject.SetActive(true);
        }
        public void StopCommunication()
        {
            BattleLogic.Singleton.CommIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Actions are not MonoBehaviours, so their coroutines run on the singleton and keep going
        /// until stopped there; StopCoroutine ignores null.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator c)
        {
            return BattleLogic.Singleton.StartCoroutine(c);
        }
        public void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            BattleLogic.Singleton.StopCoroutine(c);
        }
        public IEnumerator SetMessage(string Message)
        {
            Color c = Color.white;
            c.a = 0f;
            BattleLogic.Singleton.ActionText.text = Message.Trim();
            BattleLogic.Singleton.ActionText.color = c;
            // Alpha rises by 8 * deltaTime per frame, so at 60 fps the fade lasts about 8 frames;
            // the last pass clamps to 1 and does not yield, so the fade ends on the frame it
            // becomes opaque.
            float elapsed = 0f;
            while (elapsed < 1f)
            {
                elapsed += Time.deltaTime * 8f;
                if (elapsed > 1f)
                {
                    elapsed = 1f;
                }
                c.a = elapsed;
                BattleLogic.Singleton.ActionText.color = c;
                if (elapsed < 1f) yield return new WaitForEndOfFrame();
            }

            c.a = 1f;
            BattleLogic.Singleton.ActionText.color = c;
        }
        protected static IEnumerator WaitForTouch()
        {
            BattleLogic.Singleton.WaitButton.SetActive(true);
            // Only shows the button; the wait ends when other code deactivates WaitButton.
            yield return new WaitUntil(() => BattleLogic.Singleton.WaitButton.activeSelf == false);
        }
        protected static IEnumerator WaitForTouch(string Message)
        {
            // Sets the text at once, with no fade and no colour change, so it shows at whatever
            // alpha the label already has.
            BattleLogic.Singleton.ActionText.text = Message;
            BattleLogic.Singleton.WaitButton.SetActive(true);
            yield return new WaitUntil(() => BattleLogic.Singleton.WaitButton.activeSelf == false);
        }
    }

    public class BattleActionMessage : BattleAction
    {
        public string Message { get; set; }
        public override IEnumerator Activated()
        {
            yield return SetMessage(Message);
            yield return WaitForTouch();
            Completed();
        }
    }

    public class BattleActionShowTurn : BattleAction
    {
        public string Message { get; set; }
        public override IEnumerator Activated()
        {
            // The current server turn number is appended to the message.
            yield return SetMessage(Message + BattleLogic.Singleton.ServerTurn);
            yield return WaitForTouch();
            Completed();
        }
    }

    public class BattleActionSyncStateWithServer : BattleAction
    {
        bool CheckLast;
       
        public BattleActionSyncStateWithServer(bool CheckLast)
        {            
            this.CheckLast = CheckLast;
        }
        public override IEnumerator Activated()
        {
            bool exec = true;
            // With CheckLast set, ChainingValue must hold a bool; false skips the sync and
            // completes at once.
            if (CheckLast && ((bool)ChainingValue == false))
            {
                Completed();
                exec = false;
            }

            if (exec)
            {
                // The waiting message fades in while the request runs and is stopped as soon as
                // the request returns, even mid-fade.
                Coroutine c = StartCoroutine(SetMessage("In attesa dello stato della battaglia, attendere..."));
                // GET request to /battle/ followed by the current battle id, with an empty body.
                NetworkRequestAsync syncRequest = new NetworkRequestAsync("/battle/" + BattleLogic.Singleton.CurrentBattle, string.Empty);
                StartCommunication();
                yield return NetworkRequestAsync.GetRequest(syncRequest);
                StopCommunication();
                StopCoroutine(c);
                if (syncRequest.AnyError)
                {
                    // A "404" error description leaves the battle and completes; any other error
                    // waits for a touch and then asks for a redo.
                    if (syncRequest.ErrorDescription == "404")
                    {
                        Globals.LeaveBattle();
                        Completed();
                    }
                    else
                    {
                        yield return WaitForTouch("Si è verificato un errore, riprova.");

                        Redo();
                    }
                }
                else
                {
                    BattleServer.Remote.Data.RemoteBattleState state = JsonUtility.FromJson<BattleServer.Remote.Data.RemoteBattleState>(syncRequest.Result);
                    // A state that does not parse waits 3 seconds and asks for a redo without
                    // completing.
                    if (state == null)
                    {
                        yield return new WaitForSeconds(3f);
                        Redo();
                        yield break;
                    }

                    int oldTurn = BattleLogic.Singleton.ServerTurn;
                    BattleLogic.Singleton.ServerTurn = state.Turn;
                    Debug.Log("SERVER TURN: " + BattleLogic.Singleton.ServerTurn);

                    BattleLogic.Singleton.ServerHasChoicedForMe = false;
                    // If the user controls an entity and the server is more than one turn ahead
                    // (local 3, server 5), the step sets ServerHasChoicedForMe, advances the local
                    // turn by one and completes without applying the rest of the state.
                    if ((BattleLogic.Singleton.ControlledPlayer != null) && (BattleLogic.Singleton.ServerTurn - BattleLogic.Singleton.CurrentTurn) > 1)
                    {
                        BattleLogic.Singleton.ServerHasChoicedForMe = true;
                        BattleLogic.Singleton.CurrentTurn++;
                        Completed();
                        yield break;
                    }

                    BattleLogic.Singleton.SetBattleBackground(state.Background);
                    BattleLogic.Singleton.SetBackgroundMusic(state.Song);

                    // TurnEndsAt comes as a date string and is converted to UTC before use.
                    BattleLogic.Singleton.SetTurnsEndsAt(DateTime.Parse(state.TurnEndsAt).ToUniversalTime());

                    // myTeam becomes 1 when the user owns any TeamB entity, so the user's team
                    // always fills the left (player) slots; a user who owns no entity sees TeamA
                    // on the left.
                    int myTeam = 0;
                    foreach (BattleServer.Remote.Data.RemoteBattleEntity d in state.TeamB)
                    {
                        if (d.OwnerID == MyUserId())
                        {
                            myTeam = 1;
                            break;
                        }
                    }

                    BattleServer.Remote.Data.RemoteBattleEntity[] teamOnTheLeft;
                    BattleServer.Remote.Data.RemoteBattleEntity[] teamOnTheRight;
                    if (myTeam == 0)
                    {
                        teamOnTheLeft = state.TeamA;
                        teamOnTheRight = state.TeamB;
                    }
                    else
                    {
                        teamOnTheLeft = state.TeamB;
                        teamOnTheRight = state.TeamA;
                    }

                    // Both teams start loading together and are then awaited one by one, so the
                    // step continues only after both finish.
                    Coroutine[] teamLoads = new Coroutine[]
                    {
                        StartCoroutine( SyncRemoteTeamToLocal(BattleLogic.Singleton.PlayerEntities, teamOnTheLeft) ),
                        StartCoroutine( SyncRemoteTeamToLocal(BattleLogic.Singleton.EnemyEntities, teamOnTheRight ) )
                    };

                    foreach (Coroutine teamLoad in teamLoads) yield return teamLoad;

                    // The controlled entity is cleared and searched for again among the loaded
                    // slots on both sides; null means the user owns none.
                    BattleLogic.Singleton.ControlledPlayer = null;

                    foreach (Transform t in BattleLogic.Singleton.PlayerEntities)
                    {
                        if (t.GetComponent<BattleEntity>().OwnerID == MyUserId())
                        {
                            BattleLogic.Singleton.ControlledPlayer = t;
                            break;
                        }
                    }
                    foreach (Transform t in BattleLogic.Singleton.EnemyEntities)
                    {
                        if (t.GetComponent<BattleEntity>().OwnerID == MyUserId())
                        {
                            BattleLogic.Singleton.ControlledPlayer = t;
                            break;
                        }
                    }

                    // The leave button is shown only when the user controls no entity.
                    BattleLogic.Singleton.LeaveButton.gameObject.SetActive(BattleLogic.Singleton.ControlledPlayer == null);
                    BattleLogic.Singleton.CurrentTurn = state.Turn;
                    BattleLogic.Singleton.CurrentPhase = state.Phase;

                    if (state.IsOver == true)
                    {
                        BattleLogic.Singleton.LoadingPanel.SetActive(false);

                        // Rewards default to an empty array; across both teams, the last entity
                        // owned by the user supplies them.
                        RemoteRewardRowDescriptor[] rewards = new RemoteRewardRowDescriptor[0];

                        foreach (BattleServer.Remote.Data.RemoteBattleEntity p in state.TeamA)
                        {
                            if (p.OwnerID == MyUserId())
                            {
                                rewards = p.Rewards;
                            }
                        }
                        foreach (BattleServer.Remote.Data.RemoteBattleEntity p in state.TeamB)
                        {
                            if (p.OwnerID == MyUserId())
                            {
                                rewards = p.Rewards;
                            }
                        }

                        // A tie waits for a touch, then opens the result view in the BattleGiven
                        // state.
                        if (state.IsTied)
                        {                            
                            yield return WaitForTouch("Lo scontro è finito in parità.");
                            BattleLogic.Singleton.ResultView.GetComponent<BattleResultView>().SetBattleResult((int)BattleLib.BattleState.BattleGiven, rewards);
                            BattleLogic.Singleton.ResultView.gameObject.SetActive(true);
                        }
                        else
                        {
                            bool amIaWinner = false;
                            // The user wins if their id appears among the Winners ids.
                            foreach (string s in state.Winners)
                            {
                                if (s == MyUserId())
                                {
                                    amIaWinner = true;
                                }
                            }
                            if (amIaWinner)
                            {
                                yield return SetMessage("Battaglia terminata, hai vinto lo scontro!");
                            }
                            else
                            {
                                yield return SetMessage("Battaglia terminata, hai perso lo scontro!");
                            }

                            // The game-over path opens the result view and ends without calling
                            // Completed.
                            BattleLogic.Singleton.ResultView.GetComponent<BattleResultView>().SetBattleResult(amIaWinner ? (int)BattleLib.BattleState.Victory : (int)BattleLib.BattleState.Death, rewards);
                            BattleLogic.Singleton.ResultView.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        Completed();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the local slots from the remote entities in order. If the team is longer than the
        /// slot array, every slot is hidden and nothing loads. Otherwise the first team.Length
        /// slots are shown and set up one after another, each setup awaited, and the rest are
        /// hidden. With 4 slots and 2 entities, slots 0 and 1 load and 2 and 3 hide; with 5
        /// entities, all 4 hide.
        /// </summary>
        IEnumerator SyncRemoteTeamToLocal(Transform[] transforms, BattleServer.Remote.Data.RemoteBattleEntity[] team)
        {
            for (int i = 0; i < transforms.Length; i++)
            {
                if (team.Length > transforms.Length)
                {
                    transforms[i].gameObject.SetActive(false);
                    continue;
                }
                else if (i < team.Length)
                {
                    transforms[i].gameObject.SetActive(true);
                    yield return transforms[i].GetComponent<BattleEntity>().SetupFromRemote(team[i]);
                }
                else
                {
                    transforms[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public class BattleActionGetTurnResultEntry : BattleActionGetTurnResult
    {
        public BattleActionGetTurnResultEntry(int CheckForPhase) : base(CheckForPhase)
        {
        }
        public override IEnumerator Activated()
        {
            // After turn 1 the step only hides the loading panel, shows the leave button when
            // there is no controlled entity or its EntityID is empty, and completes without
            // running the inherited step.
            if (BattleLogic.Singleton.CurrentTurn > 1)
            {
                BattleLogic.Singleton.LoadingPanel.SetActive(false);
                if (BattleLogic.Singleton.ControlledPlayer == null)
                {
                    BattleLogic.Singleton.LeaveButton.gameObject.SetActive(true);
                }
                else if ((BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity>().EntityID == string.Empty))
                {
                    BattleLogic.Singleton.LeaveButton.gameObject.SetActive(true);
                }

                Completed();
            }
            else
            {
                // On the first turn, CurrentTurn is held at 0 while the inherited step runs and is
                // restored afterwards.
                int oldTurn = BattleLogic.Singleton.CurrentTurn;
                BattleLogic.Singleton.CurrentTurn = 0;

                var entities = BattleLogic.Singleton.EntitiesTransform();


                // Every entity's canvas is hidden and its sprite animator gets Hidden set to true,
                // then the step waits one second before the inherited step runs.
                foreach (Transform e in entities)
                {
                    e.GetComponentInChildren<BattleEntity>().Canvas.gameObject.SetActive(false);
                    e.GetComponentInChildren<BattleSprite>().SpriteAnimator.SetBool("Hidden", true);
                }

                yield return new WaitForSeconds(1f);
                yield return base.Activated();

                BattleLogic.Singleton.CurrentTurn = oldTurn;
            }
        }
    }
}
