/*
 * Handles zone information. When "coverage" is false, the queued action only marks the view as
 * uncovered. Otherwise it parses the territory JSON, an optional tile id, the "magic" and "battle"
 * values, and queues an action to update the view.
 */
using System;
using BattleLib.Remote;
using Newtonsoft.Json;
using BattleLib.Protocol.RPC;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class ZoneInformationCommand : RTECommand
    {
        public ZoneInformationCommand() :
            base()
        {
        }

        public override bool Execute(RTEClient client)
        {
            // "coverage" must parse as a bool. "True" or "false" in any case works, and anything
            // else throws FormatException.
            var TooFar = !bool.Parse(this.Request.Params["coverage"].ToString());

            var tileInformation =  TooFar ? null :
                    JsonConvert.DeserializeObject<EntityInformationResponse>(this.Request.Params["territory"].ToString());

            // A missing "tid" key falls back to an empty string. The "territory", "magic" and
            // "battle" keys are required whenever coverage is true.
            var TileId = TooFar ? string.Empty :
                this.Request.Params.ContainsKey("tid") ?
                this.Request.Params["tid"].ToString() : string.Empty;

            var MagicNumber = TooFar ? 0 : int.Parse(this.Request.Params["magic"].ToString());

            // Concatenating with string.Empty turns a null "battle" value into "". The
            // null-or-empty check below then skips SetBattleId for it.
            var refBattleId = TooFar ? null : string.Empty + this.Request.Params["battle"];

            // Parsing happens in Execute, and the view changes happen in the queued action. Inside
            // it, the battle id is set first, then the territory, the coverage flag and the battle
            // check, in that order.
            GameViewUpdater.PushAction((GameViewUpdater viewer) =>
            {
                if(TooFar)
                {
                    viewer.SetCovered(false);
                    return;
                }

                if (!string.IsNullOrEmpty(refBattleId))
                    Globals.SetBattleId(refBattleId);

                viewer.SetTerritory(TileId,tileInformation,true);
                viewer.SetCovered(true);
                viewer.CheckIsInBattle();

            });

            return true;
        }
    }
}
