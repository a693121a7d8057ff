/*
 * Handles invite state changes. It reads the state and invite id and, if an "invite" key is
 * present, deserializes an InviteGroup. It then queues a GameViewUpdater action that raises
 * OnInviteUpdate with the id and state.
 */
using System;
using BattleLib.Remote;
using UnityEngine;
using BattleServer.Core.RTE;
using Newtonsoft.Json;
using BattleLib.Core;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class InviteUpdateCommand : RTECommand
    {
        public InviteUpdateCommand() :
            base()
        {
        }

        public static event Action<string, string> OnInviteUpdate;

        public override bool Execute(RTEClient client)
        {
            var state = Request.Params["state"].ToString();
            var id = Request.Params["id"].ToString();

            InviteGroup invite = null;
            if(Request.Params.ContainsKey("invite"))
            {
                invite = JsonConvert.DeserializeObject<InviteGroup>(Request.Params["invite"].ToString());
            }

            Debug.Log("[RTE] InviteUpdate " + state + " for " + id);


            // Subscribers run when GameViewUpdater executes the queued action, not during Execute.
            // The null check is also done at that later moment, so a handler added in between
            // still receives the update.
            GameViewUpdater.PushAction((GameViewUpdater p) =>
            {
                if (OnInviteUpdate != null)
                {
                    OnInviteUpdate(id, state);
                }
            });

            return true;
        }
    }
}
