/*
 * One trainer entry in a gym or dungeon list. Either Set overload stores the trainer, colours the
 * name green when WinnedAgaints is set, and picks the face picture. Update then runs every frame
 * and enables the button only while the stored trainer's WaitFor is zero. Pictures given as http
 * addresses come from the local cache or from a one-at-a-time download with retries.
 */
using BattleLib.Protocol.Game;
using BattleLib.Protocol.RPC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game Script
/// 
/// TrainerButton Script, shows a trainer and activates its button when the trainer can be challenged
/// </summary>
public class TrainerButton : MonoBehaviour
{
    public Button Button;
    /// <summary>
    /// Typed as object so one field can hold either trainer type; Update checks which type it
    /// holds.
    /// </summary>
    public object Trainer;

    public Text UIName;

    public Image UIImage;

    private string _lastUrl = string.Empty;
    private bool IsDownloading;

    void Start()
    {
    }

    public void Set(GymStateResponse.TrainersInGym Trainer)
    {
        this.Trainer = Trainer;

        UIName.text = Trainer.Name;


        if (Trainer.WinnedAgaints)
            UIName.color = Color.green;
        else
            UIName.color = Color.white;


        // There are three picture sources: an http address is downloaded, a path starting with
        // Trainers/ is loaded from under Faces/ (Trainers/red becomes Faces/Trainers/red), and
        // anything else is loaded as given.
        if (Trainer.ProfilePic.StartsWith("http"))
        {

            StartCoroutine(SetImageCoroutine(Trainer.ProfilePic));

        }
        else if (Trainer.ProfilePic.StartsWith("Trainers/"))
        {

            UIImage.sprite = GameResources.Load<Sprite>("Faces/" + Trainer.ProfilePic);

        }
        else
        {

            UIImage.sprite = GameResources.Load<Sprite>(Trainer.ProfilePic);


        }
    }


    public void Set(DungeonStateResponse.TrainersInDungeon Trainer)
    {
        this.Trainer = Trainer;

        UIName.text = Trainer.Name;


        if (Trainer.WinnedAgaints)
            UIName.color = Color.green;
        else
            UIName.color = Color.white;


        if (Trainer.ProfilePic.StartsWith("http"))
        {

            StartCoroutine(SetImageCoroutine(Trainer.ProfilePic));

        }
        else if (Trainer.ProfilePic.StartsWith("Trainers/"))
        {

            UIImage.sprite = GameResources.Load<Sprite>("Faces/" + Trainer.ProfilePic);

        }
        else
        {

            UIImage.sprite = GameResources.Load<Sprite>(Trainer.ProfilePic);


        }
    }

    private IEnumerator SetImageCoroutine(string URL)
    {


        while (!Caching.ready)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(URL)) yield break;

        // Waits in 3-second steps while another download from this button is still running.
        while (IsDownloading)
        {
            yield return new WaitForSeconds(3);
        }

        if (URL == _lastUrl) yield break;


        Sprite Cached = LocalCache.GetSpriteFromCache(URL);

        if (Cached != null)
        {
            UIImage.sprite = Cached;
            UIImage.color = new Color(1, 1, 1, 1);

            yield break;
        }


        IsDownloading = true;
        WWW www = new WWW(URL.Replace(" ", "%20"));

        // Wait for download to complete
        yield return www;
        IsDownloading = false;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("SetImage " + www.error);

            // Cleared so that the retry is not stopped by the same-address check.
            _lastUrl = null;

            yield return new WaitForSeconds(3);
            // The retry runs as its own coroutine after 3 seconds, and this one ends.
            StartCoroutine(SetImageCoroutine(URL));
            yield break;
        }

        Debug.Log("SetImage " + URL);
        UIImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
        _lastUrl = URL;


        // The raw bytes are cached under the address, so a later request for it is served by
        // GetSpriteFromCache.
        LocalCache.Set(URL, www.bytes);

    }

    void Update()
    {
        // Checked every frame, so the button turns on as soon as WaitFor reaches zero; with no
        // trainer set, the button is left as it is.
        if ((Trainer is GymStateResponse.TrainersInGym))
            Button.interactable = (Trainer as GymStateResponse.TrainersInGym).WaitFor == TimeSpan.Zero;
        else if (Trainer is DungeonStateResponse.TrainersInDungeon)
            Button.interactable = (Trainer as DungeonStateResponse.TrainersInDungeon).WaitFor == TimeSpan.Zero;
    }
}
