/*
 * Runs an instantiated dialogue box. Open checks the dialogue, clones its prefab, sets the picture
 * and text, and links the box's finish event back to the dialogue. SetMessage fills @Name
 * placeholders from Trainer properties of the current Identity, and NextPage scrolls the text up
 * one page at a time. After the last page, the Finish trigger starts an animation whose end is
 * expected to call AnimFinished, which removes the box and raises OnTalkFinish.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TalkSystem : MonoBehaviour
{
    public string Message;
    public Text UIText;
    public RectTransform UITextParent;
    public GameObject NextButton;
    public float PageHeight;

    private int TotalPages;
    private int CurrentPage;
    public Animator Animator;
    public Image UIImage;

    public event System.Action OnTalkFinish;

    private void SetDialog(TalkDialogue dialogue)
    {
        UIImage.overrideSprite = dialogue.Sprite;
        SetMessage(dialogue.Message);
    }

    public void NextPage()
    {
        float textHeight = UIText.rectTransform.sizeDelta.y;
        if (PageHeight == 0f)
        {
            PageHeight = UIText.transform.parent.parent.GetComponent<RectTransform>().rect.height;
        }
        // The page count is taken once, as whole pages of text height over the viewport height.
        // For example, text 250 high in a 100-high view gives 2 pages, so the third NextPage call
        // reaches Finish.
        if (TotalPages == 0)
        {
            TotalPages = (int)(textHeight / UIText.transform.parent.parent.GetComponent<RectTransform>().rect.height);
        }
        CurrentPage++;
        if (CurrentPage > TotalPages)
        {
            Finish();
        }
        else
        {
            UITextParent.anchoredPosition = new Vector2(0, (UITextParent.anchoredPosition.y + PageHeight));
        }
    }

    public void Finish()
    {
        Animator.SetTrigger("Finish");
    }

    public void AnimFinished()
    {
        Destroy(this.gameObject);
        if (this.OnTalkFinish != null)
        {
            this.OnTalkFinish();
        }
    }

    public void SetMessage(string Text)
    {
        string resolvedText = Text;
        int indexOfShortcut = 0;
        // Each @ is followed by a run of letters, and that run is looked up as a Trainer property.
        // With Identity set, "Hi @Name!" has "@Name" replaced by the property's value; without
        // Identity, every placeholder becomes "?".
        while ((indexOfShortcut = resolvedText.IndexOf("@", indexOfShortcut)) >= 0)
        {
            var property = string.Empty;
            for (int i = indexOfShortcut + 1; i <= resolvedText.Length; i++)
            {
                if (i < resolvedText.Length && Char.IsLetter(resolvedText[i]))
                {
                    property += resolvedText[i];
                    continue;
                }
                else
                {
                    var prop = typeof(BattleLib.Core.Trainer).GetProperty(property);
                    if (ServerScript.Identity != null)
                    {
                        // An unknown name is left in the text, and the search moves past this @ so
                        // it is not found again.
                        if (prop == null)
                        {
                            indexOfShortcut++;
                            break;
                        }
                        var value = prop.GetValue(ServerScript.Identity, null);
                        // Replace swaps every occurrence of this placeholder at once, and the
                        // search resumes from the same index, which now points at the inserted
                        // value.
                        resolvedText = resolvedText.Replace("@" + property, value + string.Empty);
                    }
                    else
                    {
                        var value = "?";
                        resolvedText = resolvedText.Replace("@" + property, value + string.Empty);
                    }
                    break;
                }
            }
        }

        Message = resolvedText;
        // Scrolls the text back to the top for the new message.
        UITextParent.anchoredPosition = new Vector2(0, 0);
        UIText.text = resolvedText;
        NextButton.gameObject.SetActive(true);
    }

    public static void Open(TalkDialogue dialogue)
    {
        if (dialogue.CanBeOpened())
        {
            var dialog = Instantiate(dialogue.TalkSystem);
            var talkSystem = dialog.GetComponent<TalkSystem>();
            talkSystem.SetDialog(dialogue);
            talkSystem.OnTalkFinish += () => { dialogue.TalkFinished(); };
        }
    }
}
