/*
 * Holds one dialogue's picture, its text and the dialogue prefab to open. TalkSystem.Open shows it
 * when CanBeOpened allows, and once the dialogue closes it calls TalkFinished, which fires the
 * inspector event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TalkDialogue : MonoBehaviour
{
    public TalkSystem TalkSystem;
    public UnityEvent OnTalkFinish;

    public Sprite Sprite;
    [Multiline]
    public string Message;

    public void TalkFinished()
    {
        if (OnTalkFinish != null)
        {
            OnTalkFinish.Invoke();
        }
    }

    /// <summary>
    /// Override for implement custom requirements for opening
    /// </summary>
    /// <returns></returns>
    public virtual bool CanBeOpened()
    {
        return true;
    }
}
