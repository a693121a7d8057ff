/*
 * Holds two small actions: one switches a UI object on or off only while the controlled player has
 * HP left, and the other runs a callback. Both complete in the same frame they are activated.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Remote.Data;

namespace BattleSystem
{
    public class BattleActionObjectToggler : BattleSystem.BattleAction
    {
        public Transform Destination { get; set; }
        public bool Value { get; set; }

        public BattleActionObjectToggler (Transform Destination, bool Value)
        {

            this.Destination = Destination;
            this.Value = Value;

        }

        public override IEnumerator Activated ()
        {

			BattleEntity as_entity = BattleLogic.Singleton.ControlledPlayer.GetComponent<BattleEntity>();

			// With zero HP the object is left as it is, but the action still completes.
			if (null != as_entity && as_entity.Hp != 0f) {

				Destination.gameObject.SetActive(Value);

			}
            
			Completed ();

            yield break;

        }
    }

    public class BattleActionDelegate : BattleSystem.BattleAction
    {

        private Action<BattleAction> Callback;
        public BattleActionDelegate (Action<BattleAction> Callback)
        {

            this.Callback = Callback;

        }

        public override IEnumerator Activated ()
        {

            // The callback runs synchronously and receives this action, so it cannot wait on
            // anything; completion follows as soon as it returns.
            this.Callback (this);

            Completed ();

            yield break;

        }

    }

}
