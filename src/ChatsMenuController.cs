/*
 * Lists the player's chat rooms grouped by category and opens the chosen one in ChatController.
 * UpdateData fetches the rooms, UpdateUI rebuilds the list under category headers, and clicking a
 * row opens that room. OnNewChatMessage updates the last message shown on matching rows, and
 * pushes a flash notification when this menu's GameObject is inactive.
 */
using BattleClient.Remote;
using BattleLib.Protocol.Chat;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChatsMenuController : BasicController
{
    public Transform Container;
    public Transform ListItemPrefab;
    public Transform HeaderPrefab;

    private ServerResponseHolder<List<ChatRoomInformation>> LastServerResponse;
    public ChatController ChatController;
    public FlashBadgesController FlashChatController;
    public Transform FlashChatPrefab;
    public override void SetDataForUI(string data)
    {
        // Like ChatController, this writes into the holder that UpdateData stored, so that call
        // must come first.
        LastServerResponse.Data = JsonConvert.DeserializeObject<List<ChatRoomInformation>>(data);
        StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<List<ChatRoomInformation>>();
        yield return ServerScript.Server.GetChats(response);
        LastServerResponse = response;
    }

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
        // createdRows is cleared along with the UI, so OnNewChatMessage only updates rows that
        // still exist.
        createdRows.Clear();
        // Categories appear in this fixed order; rooms whose Category is none of these three
        // strings are not listed.
        OutputCategory("Territory", "Zone locali");
        OutputCategory("Group", "Gruppi");
        OutputCategory("Player", "Allenatori");
        LoadingPanel.SetVisible(false);
    }

    List<UIChatRoomRow> createdRows = new List<UIChatRoomRow>();

    private void OutputCategory(string Cat, string Title)
    {
        var toOutput = LastServerResponse.Data.Where(x => x.Category == Cat).ToArray();
        // A category with no rooms gets no header.
        if (toOutput.Length == 0)
        {
            return;
        }

        var createdItem = Instantiate<Transform>(this.HeaderPrefab, this.Container.position, Quaternion.identity, this.Container);
        createdItem.GetComponent<Text>().text = Title;

        foreach (var m in toOutput)
        {
            Transform row = Instantiate<Transform>(this.ListItemPrefab, this.Container.position, Quaternion.identity, this.Container);
            var controller = row.GetComponent<UIChatRoomRow>();
            controller.Set(m);
            // The lambda captures this iteration's room, since foreach variables are per-iteration
            // in C# 5 and later, so each button opens its own room.
            row.GetComponent<Button>().onClick.AddListener(() => { OnSelectedItem(m); });
            createdRows.Add(controller);
        }
    }

    private void OnSelectedItem(ChatRoomInformation m)
    {
        // A room without a title opens under the fallback title for a private chat.
        this.ChatController.OpenFor(m.Id, string.IsNullOrEmpty(m.Title) ? "Chat privata" : m.Title);
        this.ChatController.Open();
    }

    protected override void ClearUI()
    {
        while (Container.childCount > 0)
        {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    HashSet<string> flashes = new HashSet<string>();

    public void OnNewChatMessage(BattleLib.Protocol.Chat.ChatMessage msg)
    {
        if (msg == null)
        {
            Debug.Log("No msg!");
            return;
        }
        // Flashes are created only when a flash controller is assigned and this menu's GameObject
        // is inactive. The flashes set dedups by message Id, so each message flashes at most once.
        if (this.FlashChatController != null && !gameObject.activeSelf)
        {
            if (flashes.Add(msg.Id))
            {
                var createdItem = Instantiate<Transform>(this.FlashChatPrefab);
                createdItem.GetComponent<FlashChatMessageController>().SetInvite(msg);
                FlashChatController.Push(createdItem);
            }
        }
        // Every row whose room id equals the message's SessionId gets the new last message,
        // whether or not the menu is visible.
        foreach (var i in createdRows)
        {
            if (i.ChatRoomInformation.Id == msg.SessionId)
            {
                i.UpdateLastMessage(msg);
            }
        }
    }
}
