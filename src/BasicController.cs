/*
 * Base for panels that load data from a server and then draw it. Enabling the component, or
 * calling RequestFullUpdate, runs OpenCoroutine, which clears the UI and then runs
 * RefreshCoroutine. RefreshCoroutine shows a message on the loading panel, waits for the
 * subclass's UpdateData to finish, pauses 0.3 seconds and then runs UpdateUI. Subclasses keep the
 * fetched data in their own fields between UpdateData and UpdateUI, so the two must run in that
 * order. RequestRefresh skips the clearing step, and small helpers cover sounds, hex colours and
 * alerts.
 */
using BattleLib.Core;
using System.Collections;
using UnityEngine;

/// <summary>
/// Game Script
/// 
/// BasicController Script, used for handling server response process
/// and loading panel
/// </summary>
public abstract class BasicController : MonoBehaviour
{
    public UIToggler LoadingPanel;
    public UIToggler MenuToggler;
    public UIAlertController AlertController;
    public UIQuestionController QuestionController;

    /// <summary>
    /// Fetch step; RefreshCoroutine yields on it, so UpdateUI only starts after it has completed.
    /// </summary>
    protected abstract IEnumerator UpdateData();

    protected abstract IEnumerator UpdateUI();

    protected abstract void ClearUI();

    /// <summary>
    /// Lets data arrive as a string instead of through UpdateData; each subclass decides whether to
    /// parse it or ignore it.
    /// </summary>
    public abstract void SetDataForUI(string data);

    public void PlayCursor()
    {
        SystemAudio.Instance.PlayCursor();
    }

    public void PlaySuccess()
    {
        SystemAudio.Instance.PlaySuccess();
    }
    public void PlayError()
    {
        SystemAudio.Instance.PlayBuzzer();
    }

    internal virtual void OnEnable()
    {
        // Each time the component becomes enabled, the whole clear-and-load cycle runs again.
        StartCoroutine(OpenCoroutine());
    }

    internal virtual void OnDisable()
    {

    }

    public virtual void Open()
    {
        MenuToggler.SetVisible(true);
    }

    public void SetMessage(string Message)
    {
        Debug.Log(Message);
        // The message is shown only when the loading panel has a child named Text; otherwise it
        // goes only to the log.
        if (LoadingPanel.transform.Find("Text") != null)
        {
            LoadingPanel.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = Message;
        }
    }

    protected virtual IEnumerator OpenCoroutine()
    {
        ClearUI();


        yield return RefreshCoroutine("Attendere");
    }

    public virtual void RequestRefresh(string Message)
    {
        StartCoroutine(RefreshCoroutine(Message));
    }

    public virtual void RequestFullUpdate()
    {
        StartCoroutine(OpenCoroutine());
    }

    protected virtual IEnumerator RefreshCoroutine(string Message)
    {
        SetMessage(Message);
        yield return UpdateData();
        yield return new WaitForSeconds(0.3f); // prevent flickering empty screen
        yield return UpdateUI();
    }

    protected static Color GetColorFromHex(string Hex)
    {

        // A missing leading # is added, so "FF0000" and "#FF0000" both give red; anything
        // ColorUtility cannot parse falls back to white.
        if (ColorUtility.TryParseHtmlString(Hex.StartsWith("#") ? Hex : ("#" + Hex), out Color val))
        {
            return val;
        }

        return Color.white;
    }

    #region Helpers Methods
    /// <summary>
    /// Show an Alert window with the provided Message and Title
    /// </summary>
    /// <param name="Message">Message.</param>
    /// <param name="Title">Title.</param>
    protected void ShowAlert(string Message, string Title = "Attenzione")
    {
        // Without an alert controller the message only goes to the log.
        if (AlertController == null)
        {
            Debug.Log("Show alert: " + Message);
            return;
        }

        AlertController.Set(Message, Title);
        AlertController.SetVisible(true);
    }

    public void OpenDialog(TalkDialogue dialogue)
    {
        TalkSystem.Open(dialogue);
    }
    #endregion
}
