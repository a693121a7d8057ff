/*
 * Fetches one phase of the current turn from the battle server and replays it on screen. While the
 * server reports the turn as not processed, it may run a switch prompt for the local trainer or
 * wait five seconds, then calls Redo to poll again. Once processed, each result is played in
 * order: its message, an optional evolution sequence, then source and destination effects in the
 * order the animation descriptor names, with entity states applied at the moment its update order
 * names. Questions for the local user are then asked on the yes/no panel and posted back, and
 * ChainingValue tells a later phase-3 instance whether it has work to do.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Remote.Data;

namespace BattleSystem
{
    public class BattleActionGetTurnResult : BattleSystem.BattleAction
    {

		/// <summary>
		/// Used both as the phase segment of the GET path and to choose behaviour: phases 0 and 3
		/// show a waiting message, and phase 3 may be skipped depending on ChainingValue.
		/// </summary>
		private int CheckForPhase;

		public BattleActionGetTurnResult(int CheckForPhase)
		{

			this.CheckForPhase = CheckForPhase;

		}

		private void Hide ()
		{

			if (BattleLogic.Singleton.LoadingPanel.activeSelf) {
				
				BattleLogic.Singleton.LoadingPanel.SetActive (false);

			}

		}

		/// <summary>
		/// Starts one NewStateIncoming coroutine for each pair of scene entity and remote entity
		/// sharing an OwnerID, skipping slots with an empty EntityID, so all updates run at the
		/// same time. Yielding each started coroutine afterwards makes this method end only when
		/// the last one has. With two occupied slots matching one remote entry each, two coroutines
		/// run side by side.
		/// </summary>
		private IEnumerator SyncResult (RemoteBattleTurnResult result)
		{

			Hide ();

			var coroutines = new List<Coroutine> ();

			foreach (Transform EntityTransform in BattleLogic.Singleton.EntitiesTransform ()) {

				BattleEntity entity = EntityTransform.GetComponent<BattleEntity> ();
				
				if (string.IsNullOrEmpty (entity.EntityID)) {
					
					continue;

				}
				
				foreach (RemoteBattleEntity newState in result.Entities) {

					if (entity.OwnerID == newState.OwnerID) {

						coroutines.Add(StartCoroutine (NewStateIncoming (EntityTransform, entity, newState)));

					}

				}
				
			}
			
			foreach (Coroutine coroutine in coroutines) {

				yield return coroutine;

			}
			
		}

		public override IEnumerator Activated ()
		{

			bool exec = true;

			if (CheckForPhase == 3) {

				Debug.Log ("Fase 3: " + exec);
				
				// ChainingValue holds what the previous action left; only an explicit false skips
				// this phase-3 instance, while a non-bool value such as null lets it run.
				if (ChainingValue is bool && !((bool)ChainingValue)) {
					
					exec = false;

				}

			}

			if (!exec) {

				Completed ();

				yield break;

			}

			Coroutine waitmessage = null;

			if (CheckForPhase == 0) {
				
				waitmessage = StartCoroutine (SetMessage ("Attendere, in attesa del nemico..."));

			} else if (CheckForPhase == 3) {
				
				waitmessage = StartCoroutine (SetMessage ("In attesa delle domande poste agli allenatori..."));

			}

			// Ottiene il turno corrente
			// GET /battle/{battleid}/turn/{turnid}/{phaseid}
			var syncRequest = new NetworkRequestAsync (string.Concat ("/battle/", BattleLogic.Singleton.CurrentBattle, "/turn/", BattleLogic.Singleton.CurrentTurn, "/", CheckForPhase), string.Empty);
			StartCommunication ();
			yield return NetworkRequestAsync.GetRequest (syncRequest);
			StopCommunication ();
			// Stopped once the reply arrives, whether or not the waiting message has finished.
			StopCoroutine (waitmessage);
			if (syncRequest.AnyError) {
				
				yield return WaitForTouch ("Si è verificato un errore, riprova.");
				Redo ();

			} else {

				RemoteBattleTurnResults state = JsonUtility.FromJson<RemoteBattleTurnResults> (syncRequest.Result);

				// Not processed means the turn is still open on the server. If the local trainer's
				// owner ID is in NeedChanges, the switch action runs inline here; if the list is
				// empty, the code waits five seconds of real time, unaffected by time scale.
				// Either way Redo asks for the same phase again.
				if (!state.Processed) {

					if (state.NeedChanges.Count > 0) {

						BattleEntity me = BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity>();

						foreach (string tid in state.NeedChanges) {
							
							if (tid == me.OwnerID) {

								me.NeedChange = true;
								
								BattleAction changeAction = new BattleActionCheckChange (BattleLogic.Singleton.MenuCambi);

								// Activated runs again while the switch action's IsCompleted stays
								// false, so the prompt and post repeat inside this loop until it
								// completes.
								while (!changeAction.IsCompleted) {

									yield return changeAction.Activated ();

								}

							}

						}

					} else {

						yield return new WaitForSecondsRealtime (5f);

					}

					Redo ();

				} else {
				
					// Records whether the current result's entity states were already applied
					// during its animation; if not, they are applied after the animation part.
					bool stateIsSync = false;

					// Controlla prima se il server ha messo un risultato.
					if (state.Results != null) {

						FloatingCamera fc = Camera.main.GetComponent<FloatingCamera> ();

						fc.SetDefaultZoom (300f);

						foreach(RemoteBattleTurnResult result in state.Results) {

							stateIsSync = false;

							// Messaggio bello e formattato
							if (!string.IsNullOrEmpty (result.Message)) {
								
								yield return SetMessage (result.Message);

							}

							// Otteniamo il transform
							if (!string.IsNullOrEmpty (result.Animation.AnimationName)) {

								// For an evolution, the source is the last scene entity whose
								// EntityID matches the animation source. The new sprite index
								// comes from IntValue, and the message is split on newlines so its
								// first two lines become the captions, which needs at least one
								// newline in it. The name is still looked up in the animation
								// database below afterwards.
								if (result.Animation.AnimationName == "Evolution") {

									BattleEntity evoSrc = null;

									foreach (Transform EntityTransform in BattleLogic.Singleton.EntitiesTransform ()) {
										
										BattleEntity e = EntityTransform.GetComponent<BattleEntity> ();

										if (result.Animation.Source == e.EntityID) {
											
											evoSrc = e;
											
										}

									}

									string[] msgs = result.Message.Split('\n');

									yield return EvolveAnimationScript.RunCoroutine (
										string.Empty + evoSrc.SpriteIndex, evoSrc.IsShiny, evoSrc.IsFemale, string.Empty + result.Animation.IntValue, evoSrc.IsShiny, evoSrc.IsFemale,
										msgs [0], msgs [1]
									);

								}
								
								AnimDescriptor animDesc = BattleLogic.Singleton.AnimationDatabase.FindByName (result.Animation.AnimationName);

								if (animDesc != null) {

									// The source is the last entity matching Source; each entity
									// whose ID appears in Destination is added once per
									// appearance.
									Transform sourceAnim = null;
									List<Transform> destAnim = new List<Transform> ();
									
									foreach (Transform EntityTransform in BattleLogic.Singleton.EntitiesTransform()) {

										BattleEntity entity = EntityTransform.GetComponent<BattleEntity> ();
										
										if (result.Animation.Source == entity.EntityID) {
											
											sourceAnim = EntityTransform;
											
										}
										
										foreach (string dst in result.Animation.Destination) {
											
											if (dst == entity.EntityID) {

												destAnim.Add (EntityTransform);
												
											}
											
										}

									}
									
									List<GameObject> animInstances = new List<GameObject> ();

									// All three orders share one body that branches on Order. Any
									// other Order value matches no case, so nothing plays,
									// stateIsSync stays false and the states are applied after the
									// switch.
									switch (animDesc.Order) {

									case AnimDescriptor.OrderEnum.SourceDestination:
									case AnimDescriptor.OrderEnum.DestinationSource:
									case AnimDescriptor.OrderEnum.Both:

										if (animDesc.Order == AnimDescriptor.OrderEnum.SourceDestination) {
											
											if (null != fc) {

												if (null != sourceAnim && animDesc.ZoomSource) {
													
													fc.ZoomTo (sourceAnim);
													
												} else {
													
													fc.ZoomTo (null);

												}
												
											}
											
											if (null != sourceAnim && null != animDesc.Source) {
												
												GameObject instanceSource = GameObject.Instantiate (animDesc.Source, sourceAnim.position, sourceAnim.rotation, sourceAnim);

												// The last argument is true only for the BeforeAnim
												// update order, where the states are applied right
												// after this effect starts.
												instanceSource.GetComponent<BattleAnimation> ().PlayAsyncOn (sourceAnim, result.Animation.IntValue, result.Entities, animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.BeforeAnim);

												instanceSource.SetActive (true);

												animInstances.Add (instanceSource);
												
											}

											if (animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.BeforeAnim) {
												
												Hide ();
												stateIsSync = true;

												var coroutines = new List<Coroutine> ();
												
												foreach (Transform EntityTransform in BattleLogic.Singleton.EntitiesTransform()) {
													
													BattleEntity entity = EntityTransform.GetComponent<BattleEntity> ();
													
													if (string.IsNullOrEmpty (entity.EntityID)) {
														
														continue;
														
													}
													
													foreach (RemoteBattleEntity newState in result.Entities) {

														if (entity.OwnerID == newState.OwnerID) {

															coroutines.Add(StartCoroutine (NewStateIncoming (EntityTransform, entity, newState)));
															
														}
														
													}

												}
												
												foreach (Coroutine coroutine in coroutines) {

													yield return coroutine;
													
												}

											}

											// With WaitSource, each instance started so far is
											// awaited, non-persistent ones are destroyed and the
											// list is emptied; without it the source instance
											// stays in the list.
											if (animDesc.WaitSource) {
												
												foreach (GameObject inst in animInstances) {
													
													yield return inst.GetComponent<BattleAnimation>().WaitAsyncForFinish ();
													
												}

												foreach (GameObject inst in animInstances) {
													
													if (!inst.GetComponent<BattleAnimation> ().Persistent) {
														
														UnityEngine.Object.Destroy (inst);
														
													}
													
												}
												
												animInstances.Clear ();
												
											}

											if (animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.AfterSource) {

												Hide ();

												stateIsSync = true;

												yield return SyncResult (result);

											}

											if (destAnim.Count > 0 && null != animDesc.Destination) {
												
												foreach(Transform dstanim in destAnim) {

													if (null != fc) {

														if (null != dstanim && animDesc.ZoomDestination) {
															
															fc.ZoomTo (dstanim);
															
														} else {
															
															fc.ZoomTo (null);
															
														}
														
													}
														
													GameObject instanceDest = GameObject.Instantiate (animDesc.Destination, dstanim.position, dstanim.rotation, dstanim);
													instanceDest.GetComponent<BattleAnimation> ().PlayAsyncOn (dstanim, result.Animation.IntValue, result.Entities, false);
													instanceDest.SetActive (true);
													animInstances.Add (instanceDest);

													// WaitDestination makes each target's effect finish
													// before the next one starts, so targets play one
													// after another.
													if (animDesc.WaitDestination) {
														
														yield return instanceDest.GetComponent<BattleAnimation>().WaitAsyncForFinish ();
														
													}
														
												}

											}

											// This pass also destroys a source instance still in
											// the list when WaitSource was off, unless it is
											// persistent.
											if (animDesc.WaitDestination) {
												
												foreach (GameObject inst in animInstances) {
													
													if (!inst.GetComponent<BattleAnimation> ().Persistent) {
														
														UnityEngine.Object.Destroy (inst);
														
													}

												}
												
											}
											
										} else if (animDesc.Order == AnimDescriptor.OrderEnum.DestinationSource) {
											
											if (destAnim.Count > 0 && null != animDesc.Destination) {
												
												foreach(Transform dstanim in destAnim) {

													if (null != fc) {

														if (null != dstanim && animDesc.ZoomDestination) {
															
															fc.ZoomTo (dstanim);
															
														} else {
															
															fc.ZoomTo (null);
															
														}
														
													}
														
													GameObject instanceDest = GameObject.Instantiate (animDesc.Destination, dstanim.position, dstanim.rotation, dstanim);
													instanceDest.GetComponent<BattleAnimation> ().PlayAsyncOn (dstanim, result.Animation.IntValue, result.Entities, false);
													instanceDest.SetActive (true);
													animInstances.Add (instanceDest);

													if (animDesc.WaitDestination) {
														
														yield return instanceDest.GetComponent<BattleAnimation>().WaitAsyncForFinish ();
														
													}
														
												}

											}

											if (animDesc.WaitDestination) {
												
												foreach (GameObject inst in animInstances) {
													
													if (!inst.GetComponent<BattleAnimation> ().Persistent) {
														
														UnityEngine.Object.Destroy (inst);
														
													}

												}
												
												animInstances.Clear ();
												
											}

											if (animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.BeforeDestination) {
												
												Hide ();

												stateIsSync = true;

												yield return SyncResult (result);

											}
											
											if (null != fc) {

												if (null != sourceAnim && animDesc.ZoomSource) {
													
													fc.ZoomTo (sourceAnim);
													
												} else {
													
													fc.ZoomTo (null);
													
												}
												
											}
											
											if (null != sourceAnim && null != animDesc.Source) {
												
												GameObject instanceSource = GameObject.Instantiate (animDesc.Source, sourceAnim.position, sourceAnim.rotation, sourceAnim);
												instanceSource.GetComponent<BattleAnimation> ().PlayAsyncOn (sourceAnim, result.Animation.IntValue, result.Entities, false);
												instanceSource.SetActive (true);
												animInstances.Add (instanceSource);

												if (animDesc.WaitSource) {
													
													yield return instanceSource.GetComponent<BattleAnimation>().WaitAsyncForFinish ();
													
												}

											}

											if (animDesc.WaitSource) {
												
												foreach (GameObject inst in animInstances) {
													
													if (!inst.GetComponent<BattleAnimation> ().Persistent) {

														UnityEngine.Object.Destroy (inst);
														
													}

												}

												animInstances.Clear ();
												
											}

										} else {

											if (animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.BeforeDestination) {
												
												Hide ();

												stateIsSync = true;

												yield return SyncResult (result);

											}
											
											if (null != sourceAnim && null != animDesc.Source) {
												
												GameObject instance = GameObject.Instantiate (animDesc.Source, sourceAnim.position, sourceAnim.rotation, sourceAnim);
												instance.GetComponent<BattleAnimation> ().PlayAsyncOn (sourceAnim, result.Animation.IntValue, result.Entities, animDesc.UpdateOrder == AnimDescriptor.UpdateMomentEnum.BeforeAnim);
												instance.SetActive (true);
												animInstances.Add (instance);

											}
											
											if (destAnim.Count > 0 && null != animDesc.Destination) {
												
												foreach(Transform dstanim in destAnim) {

													if (null != fc) {

														if (null != dstanim && animDesc.ZoomDestination) {
															
															fc.ZoomTo (dstanim);
															
														} else {
															
															fc.ZoomTo (null);
															
														}
														
													}

													GameObject instance = GameObject.Instantiate (animDesc.Destination, dstanim.position, dstanim.rotation, dstanim);
													instance.GetComponent<BattleAnimation> ().PlayAsyncOn (dstanim, result.Animation.IntValue, result.Entities, false);
													instance.SetActive (true);
													animInstances.Add (instance);

												}

											}
											
											foreach (GameObject inst in animInstances) {
												
												yield return inst.GetComponent<BattleAnimation> ().WaitAsyncForFinish ();

												if (!inst.GetComponent<BattleAnimation> ().Persistent) {

													UnityEngine.Object.Destroy (inst);
													
												}
												
											}
											
											animInstances.Clear ();

										}
										break;

									}

								} else {
									
									// With no descriptor for the name, no effect plays and the
									// states are applied straight away.
									stateIsSync = true;

									yield return SyncResult (result);

								}

							} else if (null != fc) {
								
								fc.ZoomTo (null);
								
							}
							
							if (!stateIsSync) {
								
								yield return SyncResult (result);

							}

							if (null != fc) {
								
								fc.ZoomTo (null);
								
							}
							
							// At normal speed the player must touch after a non-empty message
							// unless it ends with a newline, which lets the next result follow
							// without a pause. When moving fast, the only pause is 1.5 seconds of
							// scaled time, and only when both source and destination are empty.
							if (!BattleLogic.Singleton.IsMovingFast) {
								
								if (!string.IsNullOrEmpty (result.Message) && !result.Message.EndsWith ("\n")) {
									
									yield return WaitForTouch ();
									
								}
								
							} else {

								if ((null != result.Animation.Source && result.Animation.Source.Length == 0)
									&& (null != result.Animation.Destination && result.Animation.Destination.Length == 0)) {

									yield return new WaitForSeconds (1.5f);

								}

							}

						}

						fc.ResetDefaultZoom ();

					}

				}

				// Reset to false so a later phase-3 instance is skipped unless this reply carried
				// questions; a phase-1 reply with two questions makes it true. A phase-3 instance
				// never sets it true.
				ChainingValue = false;

				if (state.Questions != null && CheckForPhase != 3 && state.Questions.Length > 0) {

					ChainingValue = true;

					Debug.Log ("Dovrò eseguire la prossima fase 3");

					// Only unanswered questions addressed to this user are shown; the answer is
					// written back into the question so the post loop below sends it.
					for (int i = 0; i < state.Questions.Length; i++) {
						
						if(state.Questions[i].For == MyUserId()) {

							if (string.IsNullOrEmpty (state.Questions[i].Response)) {
								
								yield return SetMessage (state.Questions [i].Message);
								
								BattleLogic.Singleton.YesNoQuestionTransform.gameObject.SetActive (true);
							
								YesNoQuestion yesNoQuestion = BattleLogic.Singleton.YesNoQuestionTransform.GetComponent<YesNoQuestion> ();
							
								yesNoQuestion.SetQuestion (state.Questions [i]);
							
								yield return yesNoQuestion.WaitForAnswer ();
							
								yesNoQuestion.gameObject.SetActive (false);
							
								state.Questions [i].Response = yesNoQuestion.Answer;

							}
							
						}

					}
					
					// Every question for this user is posted, including ones answered before this
					// pass, to a path built from BattleLogic's current phase rather than
					// CheckForPhase.
					foreach (RemoteBattleQuestion q in state.Questions) {
						
						if (q.For == MyUserId ()) {

							// POST /battle/{battleid}/turn/{turnid}/{phaseid}/question
							syncRequest = new NetworkRequestAsync (string.Concat ("/battle/", BattleLogic.Singleton.CurrentBattle, "/turn/", BattleLogic.Singleton.CurrentTurn, "/", BattleLogic.Singleton.CurrentPhase, "/question"), JsonUtility.ToJson (q));
							StartCommunication ();
							yield return NetworkRequestAsync.PostRequest (syncRequest);
							StopCommunication ();
							if (syncRequest.AnyError) {
								
								// Redo is requested after the error message, so this action runs
								// again after the touch.
								yield return WaitForTouch ("Si è verificato un errore, riprova.");
								Redo ();
								
							} else {

								var ret = JsonUtility.FromJson<RemoteChoice> (syncRequest.Data);

								if (ret == null) {
									
									yield return WaitForTouch ("Si è verificato un errore grave, riprova.");
									Redo ();
									
								}

							}
							
						}
						
					}
					
				}

			}

			// The switch menu is rebuilt from the controlled entity's latest state before
			// completing, on every path that got past the phase-3 skip.
			if (null != BattleLogic.Singleton.ControlledPlayer) {
				
				BattleEntity battleEntity = BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity> ();

				BattleLogic.Singleton.SetupMenuCambi (battleEntity, false);

			}

			Completed ();

		}

		/// <summary>
		/// Plays the "AfterHit" effect only when the remote state is for the same entity and its HP
		/// dropped, e.g. 40 to 25. Unchanged HP, or a different entity sent in for the same owner,
		/// skips it. The state is applied after the effect ends, and an "AfterHit" entry must exist
		/// in the animation database.
		/// </summary>
		private IEnumerator NewStateIncoming (Transform t, BattleEntity entity, RemoteBattleEntity newState)
		{

			if (entity.EntityID == newState.EntityID && entity.Hp > newState.Hp) {
				
				AnimDescriptor animDesc = BattleLogic.Singleton.AnimationDatabase.FindByName ("AfterHit");
				
				GameObject instance = GameObject.Instantiate (animDesc.Source, t.position, t.rotation, t);
				instance.GetComponent<BattleAnimation> ().PlayAsyncOn (t, 0, null, false);
				yield return instance.GetComponent<BattleAnimation>().WaitAsyncForFinish ();
				UnityEngine.Object.Destroy (instance);

			}

			yield return entity.SetupFromRemote (newState);

		}

	}

}
