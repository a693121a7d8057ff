/*
 * Applies one zone entity change. It reads the state and id and, when a "stub" key is present,
 * deserializes the entity stub. "upd" queues UpdateEntity with the stub, and "leave" queues
 * RemoveEntity with the id.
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
    public class ZoneUpdateCommand : RTECommand
    {
        public ZoneUpdateCommand() :
            base()
        {
        }

        public override bool Execute(RTEClient client)
        {
            var type = Request.Params["state"].ToString();
            var id = Request.Params["id"].ToString();

            // Without a "stub" key, ze stays null, and an "upd" message passes that null to
            // UpdateEntity.
            ZoneInformation.ZoneStubEntity ze = null;
            if (Request.Params.ContainsKey("stub"))
            {
                ze = JsonConvert.DeserializeObject<ZoneInformation.ZoneStubEntity>(Request.Params["stub"].ToString());
            }
            
            UnityEngine.Debug.Log("[RTE] ZoneUpdate " + type + " for " + id + " " + (ze == null ? "NO STUB":ze.Stub.Name));

            // States other than "upd" and "leave" are logged and then ignored, and Execute still
            // returns true.
            if(type == "upd")
            {
                GameViewUpdater.PushAction((GameViewUpdater viewerUpdate) =>
                {
                    viewerUpdate.UpdateEntity(ze);
                });
            }else 
            if(type == "leave") 
            {
                GameViewUpdater.PushAction((GameViewUpdater viewerUpdate) =>
                {
                    
                    viewerUpdate.RemoveEntity(id);
                });
            }



            return true;
        }
    }
}
