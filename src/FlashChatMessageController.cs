using BattleLib.Protocol.Chat;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The toast of a chat message that arrives while the chats menu is closed: sender and text.
/// </summary>
public class FlashChatMessageController : MonoBehaviour
{
    public Text UIName;
    public Text UIText;

    public void SetInvite(ChatMessage msg)
    {
        UIName.text = msg.Name;
        UIText.text = msg.Text;
    }
}
