/*
 * Shows a stop's name, description, remote picture and text colours from LastResponse.Data, and
 * lets the player claim its reward. SetupUI reads the "enabled" key of the JSON payload to decide
 * whether the take button appears. TakeReward sends an entity RPC with Action 1 and turns the
 * returned items into flash badges. It then copies any refreshed details into LastResponse.Data,
 * redraws through UpdateUI, and fires OnTake. Disabling the panel fires OnClose before the base
 * disable logic runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Protocol.RPC;
using BattleLib.Protocol.Invite;

using Newtonsoft.Json;
using UnityEngine.UI;
using BattleLib.Core;

public class PokestopPreviewPanel : GenericEntityPreviewPanel
{
    public UIRemoteImage UIRemoteImage;

    public Transform ButtonTake;

    public UnityEngine.Events.UnityEvent OnTake;
    public UnityEngine.Events.UnityEvent OnClose;

    public FlashBadgesController FlashBadgesController;

    /// <summary>
    /// A photo can always be taken of a stop.
    /// </summary>
    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    /// <summary>
    /// Taps that arrive while a request is still in flight are dropped by the IsGettintReward check
    /// at the start of TakeReward.
    /// </summary>
    public void TryTakeReward()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(TakeReward());
    }

    override internal void OnDisable()
    {
        OnClose.Invoke();
        base.OnDisable();
    }

    /// <summary>
    /// Guards TakeReward against overlapping requests. It is set before the RPC and cleared when
    /// the reply arrives.
    /// </summary>
    bool IsGettintReward = false;

    protected IEnumerator TakeReward()
    {
        if(IsGettintReward)
        { 
            yield break; 
        }
        IsGettintReward = true;

        LoadingPanel.SetVisible(true);
        SetMessage("Solo un attimo!");

        ServerResponseHolder<PokestopProtocolResponse> response = new ServerResponseHolder<PokestopProtocolResponse>();
        PokestopProtocolRequest request = new PokestopProtocolRequest()
        {
            Action = 1
        };


        // Waits for the server call to finish. The response holder is filled in place, and its
        // error state is checked below.
        yield return ServerScript.Server.EntityRPC<PokestopProtocolResponse>(EntityType, EntityId, request, response);

        // Cleared as soon as the reply arrives, before any of the 4-second message waits below.
        IsGettintReward = false;

        if (response.IsError())
        {
            SetMessage("Non riesco a contattare per ottenere la ricompensa. Riprova!");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else if(response.Data.Items == null || response.Data.Items.Count == 0)
        {
            // A missing or empty item list means there is nothing to claim yet.
            SetMessage("Pokestop non ancora disponibile!");
            yield return new WaitForSeconds(4);

            LoadingPanel.SetVisible(false);
        }
        else
        {
            LoadingPanel.SetVisible(false);

            foreach (var p in response.Data.Items)
            {
                // Each item's Quantity is counted down to zero, pushing one badge per unit. For
                // example, Quantity 3 pushes three badges for that item and leaves Quantity at 0.
                while (p.Quantity > 0)
                {
                    --p.Quantity;
                    FlashBadgesController.Push(p.Name, GameResources.GetItemsIconPath(p.Icon));
                }
            }

            if (response.Data.Details != null)
            {
                // The fresh details replace the cached data, so UpdateUI redraws with the new
                // payload, including a new "enabled" value.
                LastResponse.Data = response.Data.Details;
                yield return UpdateUI();
            }

            OnTake.Invoke();
        }


        IsGettintReward = false;
    }

    override protected void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        UIRemoteImage.enabled = false;

        Buttons.gameObject.SetActive(false);
        ButtonTake.gameObject.SetActive(false);
    }


    override internal void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = BasicController.GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = BasicController.GetColorFromHex(LastResponse.Data.HexDescription);
        
        // This default is used only when the payload is empty. It carries "enabled" = "false", so
        // Buttons is shown and ButtonTake stays hidden. A payload without an "enabled" key leaves
        // ButtonTake hidden and Buttons unchanged.
        var dict = new Dictionary<string, string>() { { "last", DateTime.MinValue.ToString() }, { "enabled", "false" } };

        if(!string.IsNullOrEmpty(LastResponse.Data.JSONPayload))
        {
            dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(LastResponse.Data.JSONPayload);
        }

        string sEnabled = string.Empty;
        ButtonTake.gameObject.SetActive(false);

        if (dict.TryGetValue("enabled", out sEnabled))
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws on any other
            // text.
            bool enabled = bool.Parse(sEnabled);
            Buttons.gameObject.SetActive(true);
            ButtonTake.gameObject.SetActive(enabled);
        }      
    }
}
