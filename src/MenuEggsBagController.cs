/*
 * Lists the player's eggs as buttons labelled with short hatch progress. The list comes from
 * GetEggBag in UpdateData or from JSON in SetDataForUI, and UpdateUI adds one button per egg.
 * Choosing an egg hands only its id to MenuEgg, so that view loads it with its own request.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Core.Entities;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;

public class MenuEggsBagController : BasicController {
    
    ServerResponseHolder<List<Egg>> LastServerResponse;

    public Transform Container;
    public Transform ListItemPrefab;

    public MenuEggController MenuEgg;

    public override void SetDataForUI(string data) {
        // UpdateUI only adds buttons and never empties Container, so the old ones are removed here
        // first.
        ClearUI();
        LastServerResponse = new ServerResponseHolder<List<Egg>>() { Data = JsonConvert.DeserializeObject<List<Egg>>(data) };
        StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData() {
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<List<Egg>> response = new ServerResponseHolder<List<Egg>>();

        yield return ServerScript.Server.GetEggBag(Identity.Id, response);

        LastServerResponse = response;
    }

    public void OnSelectItem(Transform obj, Egg Item) {
        SystemAudio.Instance.PlayCursor();
        
        MenuEgg.SetEggToShow(Item.Id);
        MenuEgg.Open();
    }

    protected override IEnumerator UpdateUI() {

        if (LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        RectTransform contentRect = Container.GetComponent<RectTransform>();
        
        foreach (Egg Item in LastServerResponse.Data)
        {
            // Labels are "--" when not incubated, "OK!" when ready, "!!" under 0.01 remaining,
            // else the distance with one or two decimals, e.g. 2.25 gives "2.25Km" and 0.5 gives
            // "500.0m".
            string desc = "???";
            if (Item.Incubated)
            {
                if (Item.CanBeHatched())
                {
                    desc = "OK!";
                }
                else
                {
                    double dist = Item.RequiredDistance - Item.DoneDistance;
                    if (dist < 0.01)
                    {
                        desc = "!!";
                    }
                    else
                    {
                        if (dist > 1) desc = string.Format("{0:0.0#}", dist) + "Km";
                        else desc = string.Format("{0:0.0#}", (dist*1000)) + "m";
                    }
                }
            }
            else
            {
                desc = "--";
            }

            Transform obj = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            obj.GetComponent<UIEggButton>().Set(desc, "egg");

            // Each lambda captures its own obj and Item, so every button opens its own egg.
            obj.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(obj, Item));
        }

        LoadingPanel.SetVisible(false);

    }

    protected override void ClearUI() {
        // Detaching each child makes childCount drop at once; Destroy alone only acts at the end
        // of the frame, and the loop would not end.
        while (Container.childCount > 0) {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
