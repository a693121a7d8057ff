/*
 * Turns each game-server call into a coroutine by handing a route name and a body to one private
 * iterator, Send. The body is one of three things: the caller's request object, an anonymous
 * object whose property names become the JSON keys, or null, which is sent as the JSON text null.
 * Send is an iterator, and the public methods only return its enumerator, so nothing is sent until
 * the caller advances it. AuthToken and EnableGzip are read at that first step, so setting them
 * later affects only requests not yet started. Values used to build a body, such as the traded
 * monster, are read at once when the public method is called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BattleLib.Core;
using BattleLib.Core.Entities;
using BattleLib.Core.Events;
using BattleLib.Protocol;
using BattleLib.Protocol.Actions;
using BattleLib.Protocol.Chat;
using BattleLib.Protocol.Friends;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.Invite;
using BattleLib.Protocol.RPC;
using BattleLib.Protocol.UserIdentity;
using BattleLib.Protocol.World;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace BattleClient.Remote
{
    /// <summary>
    /// The game server's HTTP API. Every request is a JSON POST to {host}/api/{Method} carrying the
    /// AuthToken header; the reply fills the holder's Data, or its Error and ErrorCode (the HTTP
    /// status). Each method is a coroutine step: yield return ServerScript.Server.X(..., holder).
    /// </summary>
    public class Server
    {
        private readonly string host;

        public Server(string host)
        {
            this.host = host;
        }

        /// <summary>
        /// Asks for gzip replies; they are read unpacked.
        /// </summary>
        public bool EnableGzip { get; set; }

        public string AuthToken { get; private set; } = string.Empty;

        public void SetAuthToken(string token)
        {
            // Null becomes empty, so AuthToken is never null and Send always has a value for its
            // header; an empty token still sends the header.
            AuthToken = token ?? string.Empty;
        }

        /// <summary>
        /// The host as given, e.g. "http://127.0.0.1:12350".
        /// </summary>
        public string GetServerAddress()
        {
            return host;
        }

        /// <summary>
        /// The content host without scheme, e.g. "127.0.0.1:12350", which "@server" in image
        /// addresses stands for.
        /// </summary>
        public string GetContentAddress()
        {
            return host.Substring(host.IndexOf("//") + 2);
        }

        /// <summary>
        /// The photo players uploaded for a place (see UploadPhotoForEntity).
        /// </summary>
        public string GetWorldEntityPhotoUrl(string entityType, string entityId)
        {
            return host + "/api/EntityPhoto/" + entityType + "/" + entityId;
        }

        /// <summary>
        /// The reply of GetMonstersInBox, read by Newtonsoft, whose default matching of keys to
        /// these property names ignores case; a missing key leaves Monsters null or SquadCounter 0.
        /// </summary>
        public class BoxDescription
        {
            public List<Monster> Monsters { get; set; }

            public int SquadCounter { get; set; }
        }

        /// <summary>
        /// Sends the body as JSON and reads the reply into the holder; a holder may be reused, so
        /// a success clears the previous error.
        /// </summary>
        private IEnumerator Send<T>(string method, object body, ServerResponseHolder<T> holder)
        {
            // The using block disposes the request on every way out of the iterator, including the
            // early yield break on error.
            using (var request = new UnityWebRequest(host + "/api/" + method, "POST"))
            {
                // Uses Newtonsoft's default settings: an anonymous body such as new { TrainerId =
                // "t1" } becomes {"TrainerId":"t1"}, and a null body becomes the four characters
                // null.
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                // Keeps the whole reply in memory so its text can be read once the request is
                // done.
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("AuthToken", AuthToken);
                if (EnableGzip)
                {
                    request.SetRequestHeader("Accept-Encoding", "gzip");
                }

                // The caller's coroutine waits here until the request finishes; everything below
                // runs only after that.
                yield return request.SendWebRequest();

                // Covers both a failed connection and an HTTP error status. For a 404 reply, Error
                // gets Unity's error text and ErrorCode gets 404. Data is reset so a reused holder
                // does not keep an earlier success.
                if (request.isNetworkError || request.isHttpError)
                {
                    holder.Data = default(T);
                    holder.Error = request.error;
                    holder.ErrorCode = request.responseCode;
                    yield break;
                }

                try
                {
                    // A body that is the JSON literal null gives default(T) here with no error
                    // set.
                    holder.Data = JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
                    holder.Error = null;
                    // Success sets ErrorCode to 0, not to the HTTP status, so 0 marks a good reply
                    // while an error keeps the real status.
                    holder.ErrorCode = 0;
                }
                catch (JsonException e)
                {
                    // A reply that is not valid JSON for T, such as an HTML page sent with status
                    // 200, lands here with ErrorCode 200, so Error, not the code, is what marks
                    // this failure. Exception types other than JsonException are not caught here.
                    holder.Data = default(T);
                    holder.Error = e.Message;
                    holder.ErrorCode = request.responseCode;
                }
            }
        }

        public IEnumerator Login(LoginRequest request, ServerResponseHolder<LoginResponse> holder)
        {
            // The request object is sent as the whole body, not wrapped in another key.
            return Send("Login", request, holder);
        }

        public IEnumerator GetTrainerProfileComplete(string trainerId, ServerResponseHolder<TrainerProfileResponse> holder)
        {
            // The body is {"TrainerId": trainerId}; the same single-key shape serves the other
            // trainer-id calls below.
            return Send("GetTrainerProfileComplete", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator UpdateTrainerProfileComplete(TrainerProfileEditRequest request, ServerResponseHolder<TrainerProfileResponse> holder)
        {
            return Send("UpdateTrainerProfileComplete", request, holder);
        }

        public IEnumerator GetMonsterProfile(string monsterId, ServerResponseHolder<MonsterProfileResponse> holder)
        {
            return Send("GetMonsterProfile", new { MonsterId = monsterId }, holder);
        }

        public IEnumerator GetStarters(ServerResponseHolder<List<Monster>> holder)
        {
            // No arguments: the body is the JSON text null, and the AuthToken header is still
            // sent.
            return Send("GetStarters", null, holder);
        }

        public IEnumerator SelectStarter(StarterRequest request, ServerResponseHolder<Trainer> holder)
        {
            return Send("SelectStarter", request, holder);
        }

        /// <summary>
        /// The reply is read as a single FriendsResponse.Friend, not a list.
        /// </summary>
        public IEnumerator SetTrainersGroupId(string trainerId, string groupId, ServerResponseHolder<FriendsResponse.Friend> holder)
        {
            return Send("SetTrainersGroupId", new { TrainerId = trainerId, GroupId = groupId }, holder);
        }

        public IEnumerator GetSpawnConfig(string trainerId, ServerResponseHolder<Dictionary<string, string>> holder)
        {
            return Send("GetSpawnConfig", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator SetSpawnConfig(string trainerId, string level, ServerResponseHolder<Dictionary<string, string>> holder)
        {
            return Send("SetSpawnConfig", new { TrainerId = trainerId, Level = level }, holder);
        }

        public IEnumerator GetBag(string trainerId, ServerResponseHolder<BagStateResponse> holder)
        {
            return Send("GetBag", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator UseItem(string trainerId, UseItemRequest request, ServerResponseHolder<UseItemResponse> holder)
        {
            // Unlike Login, the request is nested under a Request key next to the trainer:
            // {"TrainerId": ..., "Request": {...}}.
            return Send("UseItem", new { TrainerId = trainerId, Request = request }, holder);
        }

        public IEnumerator GetEggBag(string trainerId, ServerResponseHolder<List<Egg>> holder)
        {
            return Send("GetEggBag", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator EggOperation(EggProtocolRequest request, ServerResponseHolder<EggProtocolResponse> holder)
        {
            return Send("EggOperation", request, holder);
        }

        public IEnumerator GetMyDex(string trainerId, ServerResponseHolder<DexRequestResponse> holder)
        {
            return Send("GetMyDex", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator GetEvolveState(EvolutionStateRequest request, ServerResponseHolder<EvolutionStateResponse> holder)
        {
            return Send("GetEvolveState", request, holder);
        }

        public IEnumerator RequestEvolution(string monsterId, string nextId, ServerResponseHolder<GenericResultResponse<bool>> holder)
        {
            // Reuses the body type of GetEvolveState, with Id set to the monster and NextId passed
            // as given; the reply's value comes wrapped in GenericResultResponse<bool>.
            return Send("RequestEvolution", new EvolutionStateRequest { Id = monsterId, NextId = nextId }, holder);
        }

        public IEnumerator MakePaymentToPaymentRequest(string paymentRequestId, ServerResponseHolder<PayoutInformationRequest> holder)
        {
            // The id goes under the key Id, not PaymentRequestId.
            return Send("MakePaymentToPaymentRequest", new { Id = paymentRequestId }, holder);
        }

        public IEnumerator GetDonoSegreto(ServerResponseHolder<DonoSegretoResponse> holder)
        {
            return Send("GetDonoSegreto", null, holder);
        }

        public IEnumerator PostDonoSegreto(DonoSegretoRequest request, ServerResponseHolder<DonoSegretoResponse> holder)
        {
            return Send("PostDonoSegreto", request, holder);
        }

        public IEnumerator GetSquad(string trainerId, ServerResponseHolder<List<Monster>> holder)
        {
            return Send("GetSquad", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator GetMonstersInBox(string trainerId, ServerResponseHolder<BoxDescription> holder)
        {
            return Send("GetMonstersInBox", new { TrainerId = trainerId }, holder);
        }

        public IEnumerator WithdrawMonster(string trainerId, string monsterId, string replaceMonsterId, ServerResponseHolder<List<string>> holder)
        {
            return Send("WithdrawMonster", new { TrainerId = trainerId, MonsterId = monsterId, ReplaceMonsterId = replaceMonsterId }, holder);
        }

        public IEnumerator DepositMonster(string trainerId, string monsterId, ServerResponseHolder<List<string>> holder)
        {
            return Send("DepositMonster", new { TrainerId = trainerId, MonsterId = monsterId }, holder);
        }

        /// <summary>
        /// bool? lets a JSON null reply read as null, distinct from false.
        /// </summary>
        public IEnumerator ReleaseMonster(string trainerId, string monsterId, ServerResponseHolder<bool?> holder)
        {
            return Send("ReleaseMonster", new { TrainerId = trainerId, MonsterId = monsterId }, holder);
        }

        public IEnumerator OrderSquad(string trainerId, string monsterId, int newSlot, ServerResponseHolder<bool?> holder)
        {
            // The new position goes under the key Slot; OrderBox sends the same shape to its own
            // route.
            return Send("OrderSquad", new { TrainerId = trainerId, MonsterId = monsterId, Slot = newSlot }, holder);
        }

        public IEnumerator OrderBox(string trainerId, string monsterId, int newSlot, ServerResponseHolder<bool?> holder)
        {
            return Send("OrderBox", new { TrainerId = trainerId, MonsterId = monsterId, Slot = newSlot }, holder);
        }

        public IEnumerator OrderMonstersMove(string trainerId, string monsterId, int fromSlot, int toSlot, ServerResponseHolder<bool?> holder)
        {
            // Carries both slots, From and To, next to the monster id.
            return Send("OrderMonstersMove", new { TrainerId = trainerId, MonsterId = monsterId, From = fromSlot, To = toSlot }, holder);
        }

        public IEnumerator GetFriendsList(string listName, ServerResponseHolder<FriendsResponse> holder)
        {
            return Send("GetFriendsList", new { ListName = listName }, holder);
        }

        public IEnumerator SearchFriends(SearchFriendsRequest request, ServerResponseHolder<SearchFriendsResponse> holder)
        {
            return Send("SearchFriends", request, holder);
        }

        public IEnumerator RemoveFromFriends(string listName, string trainerId, ServerResponseHolder<FriendsResponse> holder)
        {
            // Builds the FriendsRequest itself with the Remove action and nests it under Request
            // beside ListName, so callers only name the list and the trainer.
            return Send("RemoveFromFriends", new { ListName = listName, Request = new FriendsRequest { Action = FriendsRequest.ActionEnum.Remove, TrainerId = trainerId } }, holder);
        }

        /// <summary>
        /// The holder comes before avoidFlash and message in this signature. The battle payload is
        /// a new empty InviteToBattlePayload.
        /// </summary>
        public IEnumerator InviteToBattle(string targetId, string targetType, ServerResponseHolder<CreateInviteResponse> holder, bool avoidFlash, string message)
        {
            return Invite("InviteToBattle", targetId, targetType, new InviteToBattlePayload(), message, avoidFlash, holder);
        }

        public IEnumerator InviteToBeFriend(string targetId, string targetType, ServerResponseHolder<CreateInviteResponse> holder, InviteToAddToFriendList payload, string message)
        {
            // Friend invites always send AvoidFlash false.
            return Invite("InviteToBeFriend", targetId, targetType, payload, message, false, holder);
        }

        public IEnumerator InviteToTradeMonster(string targetId, string targetType, Monster monster, ServerResponseHolder<CreateInviteResponse> holder)
        {
            // monster.Id is read at this call, not when the coroutine runs, so a null monster
            // throws here before anything is sent. The whole monster travels in the payload too,
            // with an empty message and AvoidFlash false.
            return Invite("InviteToTradeMonster", targetId, targetType, new InviteToTradeMonster { MID = monster.Id, TradedMonster = monster }, string.Empty, false, holder);
        }

        private IEnumerator Invite<TPayload>(string method, string targetId, string targetType, TPayload payload, string message, bool avoidFlash, ServerResponseHolder<CreateInviteResponse> holder) where TPayload : new()
        {
            // The invite body is built now, with exactly one destination made by
            // InviteGroup.Recipient.From from the target id and type; only Send's enumerator is
            // deferred.
            return Send(method, new CreateInviteRequest<TPayload>
            {
                Destinations = new[] { InviteGroup.Recipient.From(targetId, targetType) },
                Payload = payload,
                Message = message,
                AvoidFlash = avoidFlash
            }, holder);
        }

        public IEnumerator GetInvitesFromRefId(string inviteRefId, ServerResponseHolder<InviteSession> holder)
        {
            return Send("GetInvitesFromRefId", new { RefId = inviteRefId }, holder);
        }

        public IEnumerator SendResponseToInvite(string inviteId, InviteUpdateStatusRequest request, ServerResponseHolder<InviteGroup> holder)
        {
            // Nests the status request under Request beside InviteId, the same shape as UseItem.
            return Send("SendResponseToInvite", new { InviteId = inviteId, Request = request }, holder);
        }

        public IEnumerator GetPendingInvites(ServerResponseHolder<InviteGroup[]> holder)
        {
            return Send("GetPendingInvites", null, holder);
        }

        public IEnumerator GetChats(ServerResponseHolder<List<ChatRoomInformation>> holder)
        {
            return Send("GetChats", null, holder);
        }

        public IEnumerator ResumeChat(string chatRoomId, ServerResponseHolder<List<ChatMessage>> holder)
        {
            return Send("ResumeChat", new { ChatRoomId = chatRoomId }, holder);
        }

        public IEnumerator SendMessageToChatRoom(string chatRoomId, ChatMessage message, ServerResponseHolder<ChatMessage> holder)
        {
            return Send("SendMessageToChatRoom", new { ChatRoomId = chatRoomId, Message = message }, holder);
        }

        public IEnumerator GetGameEvents(ServerResponseHolder<List<GameEvent>> holder)
        {
            return Send("GetGameEvents", null, holder);
        }

        public IEnumerator GetMyQuests(ServerResponseHolder<QuestInformationResponse> holder)
        {
            return Send("GetMyQuests", null, holder);
        }

        public IEnumerator UpdateQuest(QuestInformationRequest request, ServerResponseHolder<QuestInformationResponse> holder)
        {
            return Send("UpdateQuest", request, holder);
        }

        public IEnumerator SearchAt(SearchAtRequest request, ServerResponseHolder<FlyPlacesResponse> holder)
        {
            return Send("SearchAt", request, holder);
        }

        public IEnumerator TryFly(ServerResponseHolder<FlyPlacesResponse> holder)
        {
            return Send("TryFly", null, holder);
        }

        public IEnumerator GetGameStateView(GameStateViewRequest request, ServerResponseHolder<GameStateViewResponse> holder)
        {
            return Send("GetGameStateView", request, holder);
        }

        public IEnumerator GetEntityDetails(string entityType, string entityId, ServerResponseHolder<EntityInformationResponse> holder)
        {
            return Send("GetEntityDetails", new { EntityType = entityType, EntityId = entityId }, holder);
        }

        public IEnumerator UploadPhotoForEntity(string entityType, string entityId, byte[] image, ServerResponseHolder<GenericResultResponse<string>> holder)
        {
            // Newtonsoft writes the byte array as one base64 string under Image, so the body is
            // about a third larger than the raw image.
            return Send("UploadPhotoForEntity", new { EntityType = entityType, EntityId = entityId, Image = image }, holder);
        }

        /// <summary>
        /// A request to one place of the world, at {host}/api/EntityRPC/{entityType}/{entityId}.
        /// </summary>
        public IEnumerator EntityRPC<T>(string entityType, string entityId, object data, ServerResponseHolder<T> holder)
        {
            // Adds two path segments to the route name. data is sent as it is, and T, chosen by
            // the caller, decides how the reply is read, so one route can give replies of
            // different shapes.
            return Send("EntityRPC/" + entityType + "/" + entityId, data, holder);
        }
    }
}
