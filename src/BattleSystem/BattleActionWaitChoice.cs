/*
 * Collects the local trainer's move for phase 0 and sends it to the battle server. It completes
 * without doing anything when the phase is not 0, there is no controlled player, that player's HP
 * is zero, the turn is -1, or a choice already exists on the server or the entity. Otherwise it
 * opens the action menu, waits for a choice or the turn timer, closes every menu and posts the
 * choice. Only the exact reply "OK" completes it; any other reply is shown and leads to Redo.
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
    public class BattleActionWaitChoice : BattleSystem.BattleAction
    {

		public BattleActionWaitChoice ()
		{
		}

		public override IEnumerator Activated ()
		{
			
			if (BattleLogic.Singleton.CurrentPhase != 0) {
				
				Completed ();
				
				yield break;
				
			}

			if (null == BattleLogic.Singleton.ControlledPlayer) {
				
				Completed ();
				
				yield break;
				
			}
			
			BattleEntity entity = BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity> ();

			if (entity.Hp == 0f) {
				
				Completed ();
				
				yield break;
				
			}

			if (BattleLogic.Singleton.CurrentTurn == -1) {
				
				Completed ();
				
				yield break;
				
			}
			
			if (BattleLogic.Singleton.ServerHasChoicedForMe || (null != entity && entity.HasChoiced)) {

				Completed ();
				
				yield break;
				
			}
			
			if (null != entity) {
				
				BattleLogic.Singleton.UITurnEndsAt.enabled = true;
				
				entity.GetComponentInChildren<SpriteRenderer> ().enabled = true;

			}
			
			yield return SetMessage ("Cosa farà " + entity.DisplayName + "?");

			BattleLogic.Singleton.MenuAzioni.gameObject.SetActive (true);

			// The switch button is hidden for an entity flagged Unswitchable, so no switch can be
			// picked from this menu.
			BattleLogic.Singleton.MenuAzioni.Find ("ButtonCambia").gameObject.SetActive (!entity.Unswitchable);

			entity.SelectedChoice = null;

			// The predicate is checked each frame. Once the turn timer expires it fills in a
			// choice of type 4 with no targets, so the wait always ends and that choice is sent.
			yield return new WaitUntil (() => {

				if (BattleLogic.Singleton.IsTimeExpired ()) {
					
					entity.SelectedChoice = new BattleEntity.Choice (){ Type = 4, Value = 0, Targets = null }; // Imbambolato
					
				}

				return entity.SelectedChoice != null;

			});

			BattleLogic.Singleton.UITurnEndsAt.enabled = false;
			BattleLogic.Singleton.DialogFuga.gameObject.SetActive (false);
			BattleLogic.Singleton.MenuAzioni.gameObject.SetActive (false);
			BattleLogic.Singleton.MenuInventario.gameObject.SetActive (false);
			BattleLogic.Singleton.MenuMosse.gameObject.SetActive (false);
			BattleLogic.Singleton.MenuCambi.gameObject.SetActive (false);

			// Invia la scelta del giocatore. A questa richiesta il server può rispondere con un NG e con il
			// motivo non valido sul campo message.
			// POST /battle/{battleid}/turn/{turnid}/{phaseid}
			
			var syncRequest = new NetworkRequestAsync (string.Concat ("/battle/", BattleLogic.Singleton.CurrentBattle, "/turn/", BattleLogic.Singleton.CurrentTurn, "/", BattleLogic.Singleton.CurrentPhase), JsonUtility.ToJson (entity.SelectedChoice));
			
			StartCommunication ();

			Coroutine messagewait = StartCoroutine (SetMessage("Attendere, sto inviando la tua mossa..."));

			yield return NetworkRequestAsync.PostRequest (syncRequest);
			
			StopCommunication ();
			
			StopCoroutine (messagewait);
			
			if (syncRequest.AnyError) {

				yield return WaitForTouch ("Si è verificato un errore, riprova.");
				
				Redo ();
				
				yield break;
				
			}
			
			string ret = syncRequest.Result;
			
			if (string.IsNullOrEmpty (ret)) {
				
				yield return WaitForTouch ("Si è verificato un errore grave, riprova.");
				
				Redo ();
				
				yield break;
				
			}
			
			// A non-empty reply other than "OK" is the server's reason for refusing the move; it
			// is shown as it is and the choice is made again.
			if (ret != "OK") {
				
				yield return WaitForTouch (ret);
				
				Redo ();
				
				yield break;
				
			}
			
			entity.SelectedChoice = null;

			Completed ();
			
		}

    }

}
