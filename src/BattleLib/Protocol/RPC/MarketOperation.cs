/*
 * Market request and response types. A request holds an optional buy and an optional sell order;
 * both use MarketBuyRequest, which is an item id and a quantity. The response carries a result
 * code, a message and two bag states.
 */
using System;
using BattleLib.Protocol.Game;

namespace BattleLib.Protocol.RPC
{
    [Serializable]
    public class MarketOperationRequest
    {
        public MarketBuyRequest BuyRequest { get; set; }

        public MarketBuyRequest SellRequest { get; set; }
    }

    public class MarketOperationResponse
    {
        /// <summary>
        /// None is the default value, so a response whose result was never assigned reads as None
        /// rather than as a failure.
        /// </summary>
        public enum OperationResultEnum
        {
            None,
            BuyOK,
            BuyFailed
        }

        public OperationResultEnum OperationResult { get; set; }

        public string Message { get; set; }
        public BagStateResponse Bag { get; set; }
        public BagStateResponse YourBag { get; set; }

    }

    [Serializable]
    public class MarketBuyRequest
    {
        public string ItemId { get; set; }

        public int Quantity { get; set; }
    }
}
