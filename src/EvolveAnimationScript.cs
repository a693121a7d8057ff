/*
 * Plays an evolution scene loaded additively on top of the current one. A caller runs the static
 * RunCoroutine, which stores the sprite choices and messages in static fields before loading the
 * scene, and the scene's instance reads them in Start. WaitForMessage swaps cameras, shows both
 * messages and waits for a click. It then restores the previous camera, canvas and Markers object,
 * sets the static completed flag that RunCoroutine is waiting on, and unloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EvolveAnimationScript : MonoBehaviour
{
    public static string FirstMessage = "Coso si sta evolvendo!";
    public static string EndMessage = "Coso si è evoluto in Coso 2!";
    public static string SpriteSourceIndex;
    public static string SpriteDestinationIndex;
    public static bool SpriteFromSpriteShiny;
    public static bool SpriteFromSpriteIsFemale;
    public static bool SpriteToSpriteShiny;
    public static bool SpriteToSpriteIsFemale;
    public SpriteRenderer SpriteSource;
    public SpriteRenderer SpriteDestination;

    public Transform PushButton;
    public Text UIMessage;
    private Camera OldCamera;
    private Canvas OldCanvas;
    public Camera UseThisCamera;
    /// <summary>
    /// Handshake between the two coroutines: RunCoroutine clears it and blocks until WaitForMessage
    /// in the scene instance sets it after the click.
    /// </summary>
    private static bool completed;
    /// <summary>
    /// Markers object hidden by RunCoroutine. WaitForMessage reactivates it and nulls the field in
    /// the same frame it sets completed, so RunCoroutine's own restore at the end normally finds it
    /// null.
    /// </summary>
    private static GameObject markers;
    
    // Start is called before the first frame update
    void Start()
    {
        this.OldCanvas = UnityEngine.Object.FindObjectOfType<Canvas>();
        if (this.OldCanvas != null)
        {
            this.OldCanvas.gameObject.SetActive(false);
        }
        
        // Camera.main is captured before the scene camera is enabled and then disabled, so only
        // UseThisCamera renders during the animation; it is re-enabled after the click.
        this.OldCamera = Camera.main;
        this.OldCamera.gameObject.SetActive(false);
        this.UseThisCamera.gameObject.SetActive(true);
        
        this.SpriteSource.sprite = GameResources.GetConstSize(SpriteFromSpriteShiny, SpriteFromSpriteIsFemale, SpriteSourceIndex);
        this.SpriteDestination.sprite = GameResources.GetConstSize(SpriteToSpriteShiny, SpriteToSpriteIsFemale, SpriteDestinationIndex);
        
        StartCoroutine("WaitForMessage");
    }

    IEnumerator WaitForMessage()
    {
        this.UIMessage.text = EvolveAnimationScript.FirstMessage;

        // Fixed nine-second pause before the end message and button appear.
        yield return new WaitForSeconds(9);
        this.UIMessage.text = EvolveAnimationScript.EndMessage;

        this.PushButton.gameObject.SetActive(true);
        
        // Any left mouse release ends the scene; the wait does not depend on the button being
        // active.
        yield return new WaitUntil(() => Input.GetMouseButtonUp(0));
        this.UseThisCamera.gameObject.SetActive(false);
        this.OldCamera.gameObject.SetActive(true);
        if (this.OldCanvas != null)
        {
            this.OldCanvas.gameObject.SetActive(true);
        }

        EvolveAnimationScript.completed = true;
        if (markers != null)
        {
            markers.SetActive(true);
            markers = null;
        }
        SceneManager.UnloadScene("Scenes/EvolveScene");
    }

    public static IEnumerator RunCoroutine(string FromSpriteIndex, bool FromSpriteShiny, bool FromSpriteIsFemale, string ToSpriteIndex, bool ToSpriteShiny, bool ToSpriteIsFemale, string FromMessage, string ToMessage)
    {
        // Reset first so a flag left true by an earlier run does not end this run's wait
        // immediately.
        EvolveAnimationScript.completed = false;

        // These must be set before the scene loads, because the new instance's Start reads them to
        // pick sprites and its coroutine reads the messages.
        EvolveAnimationScript.SpriteSourceIndex = FromSpriteIndex;
        EvolveAnimationScript.SpriteDestinationIndex = ToSpriteIndex;
        EvolveAnimationScript.SpriteFromSpriteShiny = FromSpriteShiny;
        EvolveAnimationScript.SpriteFromSpriteIsFemale = FromSpriteIsFemale;
        EvolveAnimationScript.SpriteToSpriteShiny = ToSpriteShiny;
        EvolveAnimationScript.SpriteToSpriteIsFemale = ToSpriteIsFemale;
        EvolveAnimationScript.FirstMessage = FromMessage;
        EvolveAnimationScript.EndMessage = ToMessage;
        
        markers = GameObject.Find("Markers");
        if (markers != null)
        {
            markers.SetActive(false);
        }
        
        // The additive load keeps the calling scene alive underneath, which is why the new
        // instance hides and later restores that scene's canvas and camera.
        yield return SceneManager.LoadSceneAsync("Scenes/EvolveScene", LoadSceneMode.Additive);
        yield return new WaitForEndOfFrame();
        
        yield return new WaitUntil(() => EvolveAnimationScript.completed);

        if (markers != null)
        {
            markers.SetActive(true);
        }
    }
}
