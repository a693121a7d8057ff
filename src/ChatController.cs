/*
 * Chat room view. UpdateData fetches the room's history into LastServerResponse and UpdateUI
 * redraws it. New messages arrive through the static ChatCommand event, are queued, and are
 * applied in Update. OpenFor or Setup must set ChatRoom first, because an empty room is reported
 * as unavailable. A sent message appears at once as a pending row, which is updated or marked
 * failed when the server answers.
 */
using BattleClient.Remote;
using BattleLib.Protocol.Chat;
using BattleServer.Core.RTE.Commands;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChatController : BasicController
{
    public Transform Container;
    public Transform MyChatMessagePrefab;
    public Transform OtherChatMessagePrefab;

    private ServerResponseHolder<List<ChatMessage>> LastServerResponse;

    public InputField InputField;
    public Text ChatTitle;

    private string ChatRoom;
    public ScrollRect Scroller;

    /// <summary>
    /// This writes into the existing LastServerResponse, so UpdateData must have stored a holder
    /// before it is called.
    /// </summary>
    public override void SetDataForUI(string data)
    {
        LastServerResponse.Data = JsonConvert.DeserializeObject<List<ChatMessage>>(data);
        StartCoroutine(UpdateUI());
    }

    public void OpenFor(string ChatRoom, string Title)
    {
        this.ChatRoom = ChatRoom;
        this.ChatTitle.text = Title;
        Open();
    }

    public void Setup(string ChatRoom, string Title)
    {
        this.ChatRoom = ChatRoom;
        this.ChatTitle.text = Title;
    }

    /// <summary>
    /// An empty room produces an error holder instead of a request, which sends UpdateUI down its
    /// error path.
    /// </summary>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        if (string.IsNullOrEmpty(ChatRoom))
        {
            LastServerResponse = new ServerResponseHolder<List<ChatMessage>>
            {
                Data = null,
                Error = "Chat non disponibile"
            };
        }
        else
        {
            var response = new ServerResponseHolder<List<ChatMessage>>();
            yield return ServerScript.Server.ResumeChat(this.ChatRoom, response);
            LastServerResponse = response;
        }
    }

    /// <summary>
    /// The event handler only enqueues work, so rows for incoming messages are created from Update
    /// rather than inside the event callback.
    /// </summary>
    ConcurrentQueue<System.Action<ChatController>> backgroundActions = new ConcurrentQueue<System.Action<ChatController>>();

    internal override void OnEnable()
    {
        // A fresh queue on both enable and disable discards messages still waiting from before.
        this.backgroundActions = new ConcurrentQueue<System.Action<ChatController>>();
        ChatCommand.OnNewChatMessage += ChatController_OnNewChatMessage;
        base.OnEnable();
    }

    internal override void OnDisable()
    {
        ChatCommand.OnNewChatMessage -= ChatController_OnNewChatMessage;
        this.backgroundActions = new ConcurrentQueue<System.Action<ChatController>>();
        base.OnDisable();
    }

    private void ChatController_OnNewChatMessage(ChatMessage obj)
    {
        // Messages whose SessionId is not the current room are ignored.
        if (obj.SessionId == ChatRoom)
        {
            this.backgroundActions.Enqueue((ChatController controller) =>
            {
                controller.PushMessage(obj, false);
            });
        }
    }

    private void Update()
    {
        // Count is rechecked on every pass, so actions queued while draining also run in this same
        // frame.
        while (backgroundActions.Count > 0)
        {
            System.Action<ChatController> action = null;
            if (backgroundActions.TryDequeue(out action))
            {
                action.Invoke(this);
            }
        }
    }

    /// <summary>
    /// On error, the message is shown for four seconds and the menu is hidden; otherwise the list
    /// is cleared and refilled in server order.
    /// </summary>
    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4.0f);
            MenuToggler.SetVisible(false);
            yield break;
        }
        ClearUI();
        foreach (var row in LastServerResponse.Data)
        {
            PushMessage(row);
        }
        LoadingPanel.SetVisible(false);
    }

    private UIChatMessage PushMessage(ChatMessage m, bool IsPending = false)
    {
        // The own-message prefab is chosen when the sender id equals the local identity id.
        var createdItem = Instantiate<Transform>(m.SenderId == ServerScript.Identity.Id ? this.MyChatMessagePrefab : this.OtherChatMessagePrefab, this.Container.position, Quaternion.identity, this.Container);
        var controller = createdItem.GetComponent<UIChatMessage>();
        controller.Set(m, IsPending);
        // Every added row starts its own scroll-to-bottom coroutine.
        StartCoroutine(GotoTheEnd());
        return controller;
    }

    /// <summary>
    /// After a 0.2 second wait, this moves the scroll position 0.1 per frame toward 0, the bottom.
    /// Starting from 0.35, it goes 0.25, 0.15, 0.05, 0 over four frames.
    /// </summary>
    IEnumerator GotoTheEnd()
    {
        yield return new WaitForSeconds(0.2f);
        while (Scroller.verticalNormalizedPosition > 0)
        {
            Scroller.verticalNormalizedPosition = System.Math.Max(0, Scroller.verticalNormalizedPosition - 0.1f);
            yield return new WaitForEndOfFrame();
        }
    }

    public void ConfirmSendMessage()
    {
        var text = InputField.text.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        ChatMessage c = new ChatMessage()
        {
            Name = ServerScript.Identity.Name,
            SenderId = ServerScript.Identity.Id,
            ProfilePic = ServerScript.Identity.ProfilePic,
            Text = InputField.text.Trim()
        };
        InputField.text = string.Empty;
        // The pending row is created first and handed to TrySendMessage, which later updates that
        // same row.
        if (!string.IsNullOrEmpty(c.Text))
        {
            StartCoroutine(TrySendMessage(c, PushMessage(c, true)));
        }
    }

    IEnumerator TrySendMessage(ChatMessage c, UIChatMessage obj)
    {
        var response = new ServerResponseHolder<ChatMessage>();
        yield return ServerScript.Server.SendMessageToChatRoom(this.ChatRoom, c, response);
        // A failed call, or a reply whose Id is empty, marks the pending row as errored. Otherwise
        // the row is redrawn from the server's copy and is no longer pending.
        if (response == null || response.IsError())
        {
            obj.SetError(true);
        }
        else if (response.Data.Id == string.Empty)
        {
            obj.SetError(true);
        }
        else
        {
            obj.Set(response.Data, false);
        }
    }

    protected override void ClearUI()
    {
        // Children are detached before Destroy so childCount drops immediately and the loop can
        // end.
        while (Container.childCount > 0)
        {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
