/*
 * Filters incoming chat messages from the static ChatCommand event and re-raises the accepted ones
 * through a UnityEvent. This happens from Update rather than inside the event callback, and the
 * subscription exists only while the component is enabled.
 */
using BattleLib.Protocol.Chat;
using BattleServer.Core.RTE.Commands;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Marked Serializable so the event can be shown and wired in the Unity inspector.
/// </summary>
[Serializable]
public class OnChatMessageHandler : UnityEvent<ChatMessage>
{
}

public class ChatNotifications : MonoBehaviour
{
    public OnChatMessageHandler OnNewChatMessage;
    public bool SilencedAll;
    public string LimitTo;

    ConcurrentQueue<Action<ChatNotifications>> backgroundActions = new ConcurrentQueue<Action<ChatNotifications>>();

    private void OnEnable()
    {
        // Replacing the queue on enable and disable discards messages that were still waiting to
        // be raised.
        this.backgroundActions = new ConcurrentQueue<Action<ChatNotifications>>();
        ChatCommand.OnNewChatMessage += ChatController_OnNewChatMessage;
    }

    private void OnDisable()
    {
        
        ChatCommand.OnNewChatMessage -= ChatController_OnNewChatMessage;
        this.backgroundActions = new ConcurrentQueue<Action<ChatNotifications>>();
    }

    public HashSet<string> AvoidList = new HashSet<string>();

    private void ChatController_OnNewChatMessage(ChatMessage obj)
    {
        // Filters apply in this order: SilencedAll drops everything, a non-empty LimitTo accepts
        // only that session and ignores AvoidList, and otherwise any session not in AvoidList
        // passes.
        if (this.SilencedAll)
        {
            return;
        }
        if (!string.IsNullOrEmpty(LimitTo))
        {
            if (LimitTo == obj.SessionId)
            {
                this.backgroundActions.Enqueue((ChatNotifications controller) =>
                {
                    controller.OnNewMessage(obj, false);
                });
            }
        }
        else if (!AvoidList.Contains(obj.SessionId))
        {
            this.backgroundActions.Enqueue((ChatNotifications controller) =>
            {
                controller.OnNewMessage(obj, false);
            });
        }
    }

    private void OnNewMessage(ChatMessage m, bool IsPending = false)
    {
        // Pending messages are not raised, but both enqueue sites pass false, so every accepted
        // message reaches OnNewChatMessage.
        if (!IsPending)
        {
            OnNewChatMessage.Invoke(m);
        }
    }

    private void Update()
    {
        // The queue is drained until empty, including actions added while draining.
        while (backgroundActions.Count > 0)
        {
            Action<ChatNotifications> action = null;
            if (backgroundActions.TryDequeue(out action))
            {
                action.Invoke(this);
            }
        }
    }
}
