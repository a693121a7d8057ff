/*
 * Monster operation call. The request picks an operation kind and passes its arguments as a plain
 * string array. The response returns an OK or Failed code, a description and a string array of
 * result data.
 */
using System;

namespace BattleLib.Protocol.RPC
{
    [Serializable]
    public class MonsterOperationRequest
    {
        public enum OperationKindEnum
        {
            /// <summary>
            /// None is the enum's zero value, so a request that never sets Operation carries None.
            /// </summary>
            None,
            InviteToBattle,
            InviteToBattleWithGroup
        }

        public OperationKindEnum Operation { get; set; }

        public string[] Datas { get; set; }
    }

    public class MonsterOperationResponse
    {
        public enum OperationResultEnum
        {
            None,
            OK,
            Failed
        }

        public OperationResultEnum OperationResult { get; set; }

        public string StateDescription { get; set; }

        public string[] DataResponse { get; set; }
    }
}
