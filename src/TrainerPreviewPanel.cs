/*
 * Panel for another trainer: it opens their details, sends battle, trade, friend and party
 * invites, and loads their picture. Each invite coroutine shows a waiting message with
 * LoadingPanel and calls ServerScript.Server. On a transport error or a refused reply it plays the
 * error sound and shows a message for 4 seconds. On success it opens an invite preview for the
 * returned invite id. SetupUI picks the picture source and reads "isreal" and "isfriend" from the
 * payload. IsRealTrainer, set there, also decides how battle invites notify.
 */
using Newtonsoft.Json;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Friends;
using BattleLib.Protocol.Invite;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainerPreviewPanel : GenericEntityPreviewPanel
{
    public MenuTrainerController MenuTrailer;

    public MenuSquadController SquadPicker;

    public BattleInvite1VS1Preview BattlePreview;

    public TradeMonsterInvitePreview TradePreview;

    public Sprite PlaceholderSprite;

    public Transform AddToFriendButton;

    /// <summary>
    /// Objects shown only when the payload marks the trainer as real.
    /// </summary>
    public Transform[] ActiveIfIsReal;

    /// <summary>
    /// Opens MenuTrailer for the trainer with this EntityId.
    /// </summary>
    public void OpenDetails()
    {
        SystemAudio.Instance.PlayCursor();
        MenuTrailer.SetTrainerToShow(EntityId);
        MenuTrailer.Open();
    }

    public void TryInviteToBattle()
    {
        SystemAudio.Instance.PlayCursor();
        // The notify flag is true whenever SetupUI found the trainer not to be real.
        StartCoroutine(InviteToBattleCoroutine(EntityId, !IsRealTrainer));
    }

    public void TryInviteToTradeMonster()
    {
        SystemAudio.Instance.PlayCursor();
        // Nothing is sent until the player picks a monster in SquadPicker. The callback receives
        // the chosen monster.
        SquadPicker.OpenForSelection((m) => 
        {
            StartCoroutine(TryInviteToTradeMonsterCoroutine(EntityId, m));
        });
    }

    /// <summary>
    /// shouldAdd true sends a friend request and false removes the trainer. Both go to the
    /// "general" list.
    /// </summary>
    public void TryInviteToBeAFriend(bool shouldAdd)
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(InviteToBeAFriendCoroutine(EntityId, shouldAdd, "general"));
    }

    /// <summary>
    /// Same as TryInviteToBeAFriend, but for the "party" list.
    /// </summary>
    public void TryInviteToBePartyOfTheTeam(bool shouldAdd)
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(InviteToBeAFriendCoroutine(EntityId, shouldAdd, "party"));
    }

    /// <summary>
    /// Hook that is empty here. A successful removal calls it with false before the success message
    /// and with true after the 4-second wait.
    /// </summary>
    public virtual void UpdateFriends(bool beforeOrAfter)
    {
        
    }

    IEnumerator InviteToBattleCoroutine(string TargetId, bool AvoidFlashNotify)
    {
        SetMessage("Attendere\nSto inviando l'invito a lottare\n\nCi vorrà solo un momento!");
        LoadingPanel.SetVisible(true);

        var holder = new ServerResponseHolder<CreateInviteResponse>();

        // The last argument is the text sent along with the invite.
        yield return ServerScript.Server.InviteToBattle(TargetId, "Trainer", holder, AvoidFlashNotify, "Ti sfido!");

        if (holder.IsError())
        {
            PlayError();

            SetMessage("Si è verificato un errore");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else
        {
            var serverResponse = holder.Data;

            // A reply can arrive without a transport error and still be refused. In that case the
            // server's own message is shown.
            if (!serverResponse.IsSuccess)
            {
                PlayError();
                
                SetMessage(serverResponse.Message);
                yield return new WaitForSeconds(4);

                LoadingPanel.SetVisible(false);
            }
            else
            {
                PlaySuccess();

                LoadingPanel.SetVisible(false);

                // The returned invite id selects which invite the preview displays.
                BattlePreview.Set(holder.Data.Invite.Id);
                BattlePreview.Open();
            }
        }
    }

    /// <summary>
    /// Removal succeeds only when the server answers OK. Any other status shows the server
    /// message, or a fallback when that message is empty.
    /// </summary>
    IEnumerator InviteToBeAFriendCoroutine(string TargetId, bool shouldAdd, string listName)
    {
        // Removal and adding use different server calls and reply types, so each branch handles
        // its own result.
        if (!shouldAdd)
        {
            SetMessage("Attendere\nSto rimuovendo dagli amici questo allenatore\n\nCi vorrà solo un momento!");
            LoadingPanel.SetVisible(true);

            var holder = new ServerResponseHolder<FriendsResponse>();

            yield return ServerScript.Server.RemoveFromFriends(listName, TargetId, holder);

            if (holder.IsError())
            {
                PlayError();

                SetMessage("Si è verificato un errore");
                yield return new WaitForSeconds(4);

                LoadingPanel.SetVisible(false);
            }
            else if (holder.Data.Response == FriendsResponse.ResponseEnum.OK)
            {
                // Both UpdateFriends calls run while the loading panel is still visible.
                UpdateFriends(false);
                
                SetMessage(("Rimosso dagli amici con successo!"));
                yield return new WaitForSeconds(4);
                UpdateFriends(true);
                LoadingPanel.SetVisible(false);
            }
            else
            {
                PlayError();

                SetMessage(String.IsNullOrEmpty(holder.Data.Message) ? "Non puoi rimuovere questo amico in questo momento!" : holder.Data.Message);
                yield return new WaitForSeconds(4);

                LoadingPanel.SetVisible(false);
            }
        }
        else
        {
            SetMessage("Attendere\nSto inviando la richiesta di amicizia\n\nCi vorrà solo un momento!");
            LoadingPanel.SetVisible(true);

            var holder = new ServerResponseHolder<CreateInviteResponse>();

            // The list name travels with the request, so one call serves both the general and the
            // party list.
            yield return ServerScript.Server.InviteToBeFriend(TargetId, "Trainer", holder, new InviteToAddToFriendList
            {
                FriendListName = listName
            }, "Posso aggiungerti agli amici?");

            if (holder.IsError())
            {
                PlayError();

                SetMessage("Si è verificato un errore");
                yield return new WaitForSeconds(4);

                LoadingPanel.SetVisible(false);
            }
            else
            {
                var serverResponse = holder.Data;

                if (!serverResponse.IsSuccess)
                {
                    PlayError();

                    SetMessage(serverResponse.Message);
                    yield return new WaitForSeconds(4);

                    LoadingPanel.SetVisible(false);
                }
                else
                {
                    PlaySuccess();

                    LoadingPanel.SetVisible(false);

                    

                    Debug.Log("Holder: " + JsonConvert.SerializeObject(holder));

                    BattlePreview.Set(holder.Data.Invite.Id);
                    BattlePreview.Open();
                }
            }
        }
    }

    IEnumerator TryInviteToTradeMonsterCoroutine(string TargetId, Monster Monster)
    {
        SetMessage("Attendere\nSto inviando l'invito a scambiare\n\nCi vorrà solo un momento!");
        LoadingPanel.SetVisible(true);

        var holder = new ServerResponseHolder<CreateInviteResponse>();

        // The monster chosen in SquadPicker is sent with the trade invite.
        yield return ServerScript.Server.InviteToTradeMonster(TargetId, "Trainer", Monster, holder);

        if (holder.IsError())
        {
            PlayError();

            SetMessage("Si è verificato un errore");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else
        {
            var serverResponse = holder.Data;

            if (!serverResponse.IsSuccess)
            {
                PlayError();

                SetMessage(serverResponse.Message);
                yield return new WaitForSeconds(4);

                LoadingPanel.SetVisible(false);
            }
            else
            {
                PlaySuccess();

                LoadingPanel.SetVisible(false);

                TradePreview.Set(holder.Data.Invite.Id);
                TradePreview.Open();
            }
        }
    }


    override protected void ClearUI()
    {
        // Goes back to the default until SetupUI reads the next payload.
        IsRealTrainer = true;
        // A download cut off when the panel closed no longer holds back the next picture.
        IsDownloading = false;
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        UIImage.color = new Color(0, 0, 0, 0);
        
        Buttons.gameObject.SetActive(false);
    }
    /// <summary>
    /// Gate that allows only one WWW download at a time. Other image requests poll every 3 seconds
    /// until it is cleared.
    /// </summary>
    bool IsDownloading = false;
    /// <summary>
    /// URL of the picture currently shown. It is set to null after a local sprite or a failed
    /// download, so the next URL picture is always reapplied.
    /// </summary>
    string _lastUrl = String.Empty;

    IEnumerator SetImageCoroutine(string URL)
    {
        // Waits each frame until Unity's Caching system is ready.
        while (!Caching.ready)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(URL))
        {
            yield break;
        }
        while (IsDownloading)
        {
            yield return new WaitForSeconds(3);
        }
        // The same URL is already on the image, so it only needs to be made visible again.
        if (URL == _lastUrl)
        {
            UIImage.color = Color.white;

            yield break;
        }

        // A LocalCache hit skips the network entirely.
        var cached = LocalCache.GetSpriteFromCache(URL);
        if (cached != null)
        {
            UIImage.sprite = cached;
            UIImage.color = Color.white;
            _lastUrl = URL;
            yield break;
        }

        IsDownloading = true;

        // The placeholder shows while the download runs.
        UIImage.sprite = PlaceholderSprite;
        UIImage.color = Color.white;
        // Only spaces are encoded as %20. Every other character is passed through unchanged.
        var www = new WWW(URL.Replace(" ", "%20"));
        yield return www;

        IsDownloading = false;

        // A trainer opened while the picture downloaded keeps their own picture.
        if (LastResponse.Data == null || LastResponse.Data.Picture != URL)
        {
            yield break;
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogError("SetImage " + www.error);
            _lastUrl = null;
            yield return new WaitForSeconds(3);
            // The retry is started by the method name "SetImageCoroutine" after a 3-second wait.
            StartCoroutine("SetImageCoroutine", URL);
            yield break;
        }
        else
        {
            Debug.Log("SetImage " + URL);
            // The sprite covers the whole texture, and its pivot is at the bottom-left corner.
            UIImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            UIImage.color = Color.white;
            _lastUrl = URL;

            // The raw bytes are stored so the next request for this URL is served by
            // GetSpriteFromCache.
            LocalCache.Set(URL, www.bytes);
        }
    }
    private bool IsRealTrainer = true;

    
    override internal void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        if (UIDescriptions!=null)
            UIDescriptions.text = LastResponse.Data.Description;

        if (UIImage != null)
        {
            // "http" prefixes, including https, are downloaded. "Trainer…" names load from Faces/,
            // so "TrainerA" becomes "Faces/TrainerA". "Faces…" paths load as given, and any other
            // name loads from Overworld/ with ".png" appended.
            if (LastResponse.Data.Picture.StartsWith("http"))
            {
                StartCoroutine(SetImageCoroutine(LastResponse.Data.Picture));
            }
            else
            {

                if (LastResponse.Data.Picture.StartsWith("Trainer"))
                {
                    UIImage.sprite = GameResources.Load<Sprite>("Faces/" + LastResponse.Data.Picture);
                }
                else if (LastResponse.Data.Picture.StartsWith("Faces"))
                {
                    UIImage.sprite = GameResources.Load<Sprite>(LastResponse.Data.Picture);
                }
                else
                {
                    UIImage.sprite = GameResources.Load<Sprite>("Overworld/" + LastResponse.Data.Picture + ".png");
                }

                UIImage.color = Color.white;
                // Clearing it makes a later URL picture load again, even if it matches the one
                // shown before the local sprite.
                _lastUrl = null;
            }
        }

        // These defaults apply when the payload is empty or fails to parse. They hide the
        // real-only objects and the add-friend button.
        var json = new Dictionary<string, object>()
        {
            { "isfriend", true },
            { "isreal", false }
        };

        try
        {
            if (!string.IsNullOrEmpty(LastResponse.Data.JSONPayload))
            {
                // Newtonsoft turns JSON booleans into boxed bools, so the casts below work. A
                // payload that parses but lacks either key throws at those casts, outside this
                // try.
                json = JsonConvert.DeserializeObject<Dictionary<string, object>>(LastResponse.Data.JSONPayload);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        IsRealTrainer = (bool)json["isreal"];

        foreach (var T in ActiveIfIsReal)
        {
            T.gameObject.SetActive((bool)json["isreal"]);
        }

        // Shown only for a real trainer who is not yet a friend. For example, isreal true and
        // isfriend false shows the button.
        AddToFriendButton.gameObject.SetActive(!((bool)json["isfriend"]) && ((bool)json["isreal"]));
    }

}
