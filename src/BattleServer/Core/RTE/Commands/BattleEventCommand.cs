/*
 * Handles battle events from the real-time channel. It reads a tag and battle id, logs them, and
 * sets the global battle id only for the "join" tag.
 */
using System;
using BattleLib.Remote;
using UnityEngine;
using BattleServer.Core.RTE;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class BattleEventCommand : RTECommand
    {
        public BattleEventCommand() :
            base()
        {
        }

        public override bool Execute(RTEClient client)
        {
            // Both "tag" and "bid" must be present. A missing key throws KeyNotFoundException
            // before anything is logged.
            var tag = Request.Params["tag"].ToString();
            var bid = Request.Params["bid"].ToString();

            Debug.Log("BattleEventCommand " + tag + " for battle " + bid);

            // Any tag other than "join" is only logged and changes no state.
            if (tag == "join")
            {
                Globals.SetBattleId(bid);
            }
            
            return true;
        }
    }
}
