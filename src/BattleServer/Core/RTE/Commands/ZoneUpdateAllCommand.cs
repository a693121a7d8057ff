/*
 * Applies a batch of zone entity changes. The "data" parameter is a JSON array of string
 * dictionaries. Each item has a state and id and may carry a stub. "upd" queues UpdateEntity with
 * the stub, "leave" queues RemoveEntity with the id, and other states are only logged.
 */
using System;
using System.Collections.Generic;
using BattleLib.Remote;
using BattleServer.Core.RTE;
using Newtonsoft.Json;
using BattleLib.Protocol.World;
using UnityEngine;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class ZoneUpdateAllCommand : RTECommand
    {
        public ZoneUpdateAllCommand() :
            base()
        {
        }

        public override bool Execute(RTEClient client)
        {
            var jsonList = Request.Params["data"];
            // A null "data" value is only logged. Execute still returns true, so the batch counts
            // as handled.
            if(jsonList == null)
            {
                UnityEngine.Debug.Log("[RTE] ZoneUpdate INVALID LIST");
                return true;
            }

            var list = JsonConvert.DeserializeObject<List<Dictionary<string,string>>>(jsonList);

            foreach(var item in list)
            {
                // Every item must have "state" and "id" keys, or the indexer throws and the rest
                // of the batch is not processed.
                var type = item["state"].ToString();
                var id = item["id"].ToString();

                // ze and id are declared inside the loop body, so each queued lambda captures its
                // own item's values rather than the last item's.
                ZoneInformation.ZoneStubEntity ze = null;
                if (item.ContainsKey("stub"))
                {
                    ze = JsonConvert.DeserializeObject<ZoneInformation.ZoneStubEntity>(item["stub"].ToString());
                }

                UnityEngine.Debug.Log("[RTE] ZoneUpdate " + type + " for " + id + " " + (ze == null ? "NO STUB":ze.Stub.Name));

                // Actions are queued in list order. For example, an "upd" followed by a "leave"
                // for the same id runs the update before the removal.
                if (type == "upd")
                {
                    GameViewUpdater.PushAction((GameViewUpdater viewerUpdate) =>
                    {
                        viewerUpdate.UpdateEntity(ze);
                    });
                }else
                    if (type == "leave")
                    {
                    GameViewUpdater.PushAction((GameViewUpdater viewerUpdate) =>
                    {

                        viewerUpdate.RemoveEntity(id);
                     });
                }
            }

            return true;
        }
    }
}
