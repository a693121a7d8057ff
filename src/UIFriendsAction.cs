/*
 * Panel for one friend, built on the trainer preview panel. It stores the friend's display name
 * and chat session and can open a chat for that session. The base class's data and UI loading
 * steps are replaced by empty coroutines, so the panel shows only the stored name and the action
 * buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFriendsAction : TrainerPreviewPanel
{
    public ChatController ChatController;
    public MenuFriendsListController MenuFriendsToUpdate;

    public string DisplayName
    {
        get;
        set;
    }
    public string ChatSession
    {
        get;
        set;
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        yield break;
    }

    protected override void ClearUI()
    {
        UIName.text = DisplayName;
        Buttons.gameObject.SetActive(true);
    }

    /// <summary>
    /// After the base handling, false refreshes the friends list and true hides the menu.
    /// </summary>
    public override void UpdateFriends(bool beforeOrAfter)
    {
        base.UpdateFriends(beforeOrAfter);
        if (!beforeOrAfter)
        {
            MenuFriendsToUpdate.ForceUpdate();
        }
        else
        {
            MenuToggler.Hide();
        }


    }

    /// <summary>
    /// The name label is set after OpenForEntity so it always ends up showing the new friend's
    /// name.
    /// </summary>
    public void OpenFriend(string TrainersId, string DisplayName, string ChatSession)
    {
        OpenForEntity("Trainer", TrainersId);
        this.DisplayName = DisplayName;
        this.ChatSession = ChatSession;
        UIName.text = DisplayName;
    }

    public void OpenChat()
    {
        // With no session there is nothing to open, so only the error sound plays.
        if (string.IsNullOrEmpty(ChatSession))
        {
            PlayError();
            return;
        }
        this.ChatController.OpenFor(ChatSession, "Chat con " + this.DisplayName);
    }
}
