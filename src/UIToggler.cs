/*
 * Shows and hides a window, either by switching the object on and off directly or through an
 * Animator's "Appear" and "Disappear" triggers, and raises open and close events.
 */
using UnityEngine;
using UnityEngine.Events;
public class UIToggler : MonoBehaviour
{
    /// <summary>
    /// Looked up in Start, so any call made before Start takes the path without animation.
    /// </summary>
    Animator AnimatorToUse;
    public UnityEvent OnWindowOpen;
    public UnityEvent OnWindowClose;

    void Start()
    {
        AnimatorToUse = GetComponent<Animator>();
    }

    public void Show()
    {
        SetVisible(true);
    }

    public void Hide()
    {
        SetVisible(false);
    }

    public void Toggle()
    {
        if (gameObject.activeSelf)
            Hide();
        else
            Show();
    }

    public void PlayAudio(AudioClip clip)
    {
        SystemAudio.Instance.PlayOneShot(clip);
    }

    public void PlayCursor()
    {
        SystemAudio.Instance.PlayCursor();
    }

    private bool? lastState = null;

    /// <summary>
    /// IsVisible also takes the parents into account, while IsActive and Toggle look only at this
    /// object's own flag.
    /// </summary>
    public bool IsVisible()
    {
        return gameObject.activeInHierarchy;
    }
    /// <summary>
    /// Without an animator, the object is switched only when its state differs, and the matching
    /// event fires right after. With an animator, the object is activated if needed and the trigger
    /// is set. OnAppeared and OnDisappeared are not called on that path, so the events and the
    /// final deactivation depend on another caller.
    /// </summary>
    public virtual void SetVisible(bool visible)
    {
        if (AnimatorToUse == null)
        {
            if (gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
                if (visible)
                {
                    OnAppeared();
                }
                else
                {
                    OnDisappeared();
                }
            }
        }
        else
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(visible);
            }
            AnimatorToUse.SetTrigger(visible ? "Appear" : "Disappear");
        }
    }

    public void OnAppeared()
    {
        OnWindowOpen.Invoke();
    }

    /// <summary>
    /// The close event fires before the object is deactivated.
    /// </summary>
    public void OnDisappeared()
    {
        OnWindowClose.Invoke();
        gameObject.SetActive(false);
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }
}
