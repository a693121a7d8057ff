/*
 * Shows one chat room in a list: its title, a category icon, a preview of the latest message and
 * the profile picture of that message's sender. Set loads a room, and UpdateLastMessage later
 * moves the preview forward when newer messages arrive.
 */
using BattleLib.Protocol.Chat;
using UnityEngine;
using UnityEngine.UI;

public class UIChatRoomRow : MonoBehaviour
{
    public UnityEngine.UI.Text UIName;
    public UnityEngine.UI.Text UILastMessageText;
    public UIRemoteImage UIImage;
    public UIRemoteImage UIChatIcon;
    public ChatRoomInformation ChatRoomInformation { get; private set; }

    /// <summary>
    /// Keeps the newer of the stored and incoming messages. The incoming one replaces the stored
    /// one only when none is stored or its When is strictly later, so a message with an equal
    /// timestamp is ignored. Returns whether the preview changed. Only the text is refreshed here,
    /// not the sender picture.
    /// </summary>
    public bool UpdateLastMessage(ChatMessage incomingMessage)
    {
        if (this.ChatRoomInformation == null)
        {
            UILastMessageText.text = "Ultimo messaggio non disponibile";
            return false;
        }

        bool changed = false;

        if (this.ChatRoomInformation.LastMessage == null)
        {
            this.ChatRoomInformation.LastMessage = incomingMessage;
            changed = true;
        }
        else if (this.ChatRoomInformation.LastMessage.When < incomingMessage.When)
        {
            this.ChatRoomInformation.LastMessage = incomingMessage;
            changed = true;
        }

        if (changed)
        {
            string text = this.ChatRoomInformation.LastMessage != null ? this.ChatRoomInformation.LastMessage.Name + ": " + this.ChatRoomInformation.LastMessage.Text : "Ultimo messaggio non disponibile";
            // The preview is cut to at most 100 characters, so a 130-character "Name: text" string
            // shows only its first 100.
            this.UILastMessageText.text = text.Substring(0, Mathf.Min(100, text.Length));
        }

        return changed;
    }
    public void Set(ChatRoomInformation info)
    {
        this.ChatRoomInformation = info;
        this.UIName.text = info.Title;
        // Territory rooms get the map icon, trainers' rooms the user icon; other categories show the placeholder.
        if( info.Category == "Territory" )
            UIChatIcon.SetImage("SystemSprites/map");
        else if (info.Category == "Player")
            UIChatIcon.SetImage("System/user");
        else
            UIChatIcon.ShowPlaceholder();
        string text = this.ChatRoomInformation.LastMessage != null ? this.ChatRoomInformation.LastMessage.Name + ": " + this.ChatRoomInformation.LastMessage.Text : "Ultimo messaggio non disponibile";
        this.UILastMessageText.text = text.Substring(0, Mathf.Min(100, text.Length));
        // The sender picture comes from the last message, so a room with no messages shows the
        // placeholder.
        if (info.LastMessage != null )
            UIImage.SetImage(info.LastMessage.ProfilePic);
        else
            UIImage.ShowPlaceholder();
    }

}
