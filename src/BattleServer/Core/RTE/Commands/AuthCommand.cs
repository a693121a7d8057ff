/*
 * Handles the auth command. It logs the server's "msg" parameter and marks the client as
 * authenticated.
 */
using System;
using BattleLib.Remote;
using UnityEngine;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class AuthCommand : RTECommand
    {
        public AuthCommand() :
            base()
        {
        }

        public override bool Execute(RTEClient client)
        {
            // The "msg" key must exist. A missing key makes the Dictionary indexer throw before
            // SetAuth runs.
            Debug.Log("[RTE] " + Request.Params["msg"].ToString());

            client.SetAuth();
            return true;
        }
    }
}
