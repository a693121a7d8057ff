/*
 * Decides whether the locally controlled trainer must send in a replacement. If so, it shows the
 * switch menu without its cancel button, waits for a pick and posts it to the battle server for
 * the current battle, turn and phase. It completes at once on the first activation of any
 * instance, when no switch is needed, or when no party member has HP left. A network error or an
 * unreadable reply shows a message and calls Redo, and the menu stays open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Remote.Data;

namespace BattleSystem
{
    public class BattleActionCheckChange : BattleSystem.BattleAction
    {

		public Transform MenuCambi;

		/// <summary>
		/// Static, so it is shared by every instance: only the first activation in the whole
		/// process is skipped, and every later instance runs the full check.
		/// </summary>
		public static bool FirstRun = true;

		public BattleActionCheckChange (Transform MenuCambi)
		{

			this.MenuCambi = MenuCambi;

		}

		public override IEnumerator Activated ()
		{
			
			if (FirstRun) {

				FirstRun = false;

				Completed ();
				
				yield break;

			}
			
			BattleEntity entity = BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity> ();

			if (!entity.NeedChange) {
				
				Completed ();
				
				yield break;
				
			}
			
			// Counts party members with HP above zero. For a party with HP 0, 0 and 12 it becomes
			// 1 and the menu is shown; 0 means nobody can be sent in.
			int avaibles = 0;
			
			foreach (PartyElementDescriptor partyElement in BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity> ().Party) {
				
				if (partyElement.Hp > 0) {
					
					avaibles++;
					
				}
				
			}
			
			if (avaibles == 0) {
				
				Completed ();
				
				yield break;
				
			}
			
			yield return SetMessage ("Chi vuoi mandare in campo?");

			MenuCambi.gameObject.SetActive(true);
			MenuCambi.Find("Annulla").gameObject.SetActive(false);

			// Cleared first so the wait below resumes only on a choice made from this menu, not on
			// one left from earlier.
			entity.SelectedChoice = null;
			
			yield return new WaitUntil(() => {
				
				return entity.SelectedChoice != null;
				
			});
			
			var syncRequest = new NetworkRequestAsync (string.Concat ("/battle/", BattleLogic.Singleton.CurrentBattle, "/turn/", BattleLogic.Singleton.CurrentTurn, "/", BattleLogic.Singleton.CurrentPhase), JsonUtility.ToJson (entity.SelectedChoice));
			
			StartCommunication ();
			
			yield return NetworkRequestAsync.PostRequest (syncRequest);
			
			StopCommunication ();
			
			if (syncRequest.AnyError) {
				
				yield return WaitForTouch ("Si è verificato un errore, riprova.");
				
				Redo ();
				
				yield break;
				
			}	
			
			var ret = JsonUtility.FromJson<RemoteChoice> (syncRequest.Data);
			
			if (null != ret) {

				// The cancel button comes back only on success; on the failure paths the menu
				// stays open without it.
				MenuCambi.gameObject.SetActive(false);
				MenuCambi.Find("Annulla").gameObject.SetActive(true);
				
				Completed ();
				
			} else {

				yield return WaitForTouch ("Si è verificato un errore grave, riprova.");
				
				Redo ();
				
			}

		}

    }

}
