/*
 * Handles room updates. It reads the room id and queues a GameViewUpdater action that logs and
 * raises OnRoomUpdateRequest with that id.
 */
using System;
using BattleLib.Remote;
using BattleServer.Core.RTE;
using Newtonsoft.Json;
using BattleLib.Protocol.World;
using UnityEngine;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class RoomUpdateCommand : RTECommand
    {
        public RoomUpdateCommand() :
            base()
        {
        }

        public static event Action<string> OnRoomUpdateRequest;

        public override bool Execute(RTEClient client)
        {
            // A missing "id" key throws here, before anything is queued.
            var id = Request.Params["id"].ToString();
            
            GameViewUpdater.PushAction((GameViewUpdater p) =>
            {
                Debug.Log("[ROOM] Update richiesto per " + id);

                if (OnRoomUpdateRequest != null)
                    OnRoomUpdateRequest(id);
            });

            return true;
        }
    }
}
