/*
 * Turns a chat command's string parameters into a ChatMessage and raises the static
 * OnNewChatMessage event with it. The event runs directly on the thread that calls Execute, not
 * through GameViewUpdater.
 */
using System;
using BattleLib.Remote;
using BattleLib.Protocol.Chat;
using BattleServer.Core.RTE;
using UnityEngine;

namespace BattleServer.Core.RTE.Commands
{
    [Serializable]
    public class ChatCommand : RTECommand
    {
        public ChatCommand() :
            base()
        {
        }

        public static event Action<ChatMessage> OnNewChatMessage;

        public override bool Execute(RTEClient client)
        {
            // Every key used below must be present. "Number" must parse as Int32, and "When" as an
            // Int64 that DateTime.FromBinary accepts, such as a value from DateTime.ToBinary.
            // Otherwise the parse throws and no event is raised.
            ChatMessage chatMessage = new ChatMessage()
            {
                Id = Request.Params["Id"],
                Name = Request.Params["Name"],
                Number = Int32.Parse(Request.Params["Number"]),
                ProfilePic = Request.Params["ProfilePic"],
                When = DateTime.FromBinary(Int64.Parse(Request.Params["When"])),
                SenderId = Request.Params["SenderId"],
                SessionId = Request.Params["SessionId"],
                Text = Request.Params["Text"],
            };

            Debug.Log("[RTE] New chat message!");

            // The event field is null when nobody has subscribed, so the check avoids a
            // NullReferenceException.
            if (OnNewChatMessage != null)
            {
                OnNewChatMessage(chatMessage);
            }

            return true;
        }
    }
}
