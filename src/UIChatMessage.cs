/*
 * Shows one chat message and a status line that switches between a sending notice, an error notice
 * and the message time.
 */
using BattleLib.Protocol.Chat;
using UnityEngine;
using UnityEngine.UI;

public class UIChatMessage : MonoBehaviour
{
    public UnityEngine.UI.Text UIName;
    public Text UIWhen;
    public Text UIMessage;
    public UIRemoteImage UIImage;
    public bool IsPending { get; private set; }
    private ChatMessage chatMessage;

    public void Set(ChatMessage chatMessage, bool IsPending)
    {
        this.chatMessage = chatMessage;
        this.IsPending = IsPending;
        UIName.text = chatMessage.Name;
        UIMessage.text = chatMessage.Text;
        UIImage.SetImage(chatMessage.ProfilePic);
        // A pending message shows the sending notice. A message at least a day old shows the date
        // and time, and a newer one shows only the time, both in local time.
        if (IsPending)
            UIWhen.text = "Invio in corso ... ";
        else if (System.DateTime.Now - chatMessage.When >= System.TimeSpan.FromDays(1))
            UIWhen.text = chatMessage.When.ToLocalTime().ToString("dd/MM/yyyy hh:mm");
        else
        UIWhen.text = chatMessage.When.ToLocalTime().ToString("hh:mm");
    }

    public void SetIsPending( bool p )
    {
        IsPending = p;
        // When the pending state ends, the time is shown in the default DateTime format, not the
        // formats chosen in Set.
        if (IsPending)
            UIWhen.text = "Invio in corso ... ";
        else
        UIWhen.text = chatMessage.When.ToLocalTime() + "";
    }

    /// <summary>
    /// Passing false redraws the status for the current IsPending value, so Set must have run first
    /// to give chatMessage a value.
    /// </summary>
    internal void SetError(bool failed)
    {
        if( failed )
            UIWhen.text = "<color=red>Non inviato</color>";
        else SetIsPending(IsPending);
    }
}
