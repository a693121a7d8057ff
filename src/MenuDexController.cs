/*
 * Fetches the player's dex with GetMyDex into LastServerResponse, and UpdateUI turns it into one
 * row for each number from 1 to Total. Numbers the server did not return get a "???" placeholder
 * that is neither seen nor owned. UpdateUI also fills the seen, caught and completion counters.
 * Only rows for owned entries open the preview, and ClearUI removes every row.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;
using BattleLib.Protocol.Game;

public class MenuDexController : BasicController
{
    public Transform Container;

    public Transform ListItemPrefab;

    public UIDexMenu UIDexPreview;

    public Text UIVisti;

    public Text UICatturati;

    public Text UICompletamento;

    private ServerResponseHolder<DexRequestResponse> LastServerResponse = new ServerResponseHolder<DexRequestResponse>();

    public override void SetDataForUI(string data)
    {
         // Uses the given JSON as the current dex reply and redraws without calling the server.
         LastServerResponse.Data = JsonConvert.DeserializeObject<DexRequestResponse>(data);
         StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        yield return ServerScript.Server.GetMyDex(Identity.Id, LastServerResponse);
    }

    public void OnSelectItem(DexRequestResponse.DexEntry Item)
    {
        SystemAudio.Instance.PlayCursor();
        // The Sprite number is passed both as the image key and as the shown number; an entry
        // counts as owned for any Owned value except No.
        UIDexPreview.Show("" + Item.Sprite, Item.Name, Item.Sprite + "", Item.Owned != DexRequestResponse.DexEntry.OwnedEnum.No, Item.Elements, Item.Description);
    }

    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        {
            var containerRect = Container.GetComponent<RectTransform>();
        }

        {
            // Entries are keyed by Sprite number; a repeated Sprite makes Dictionary.Add throw and
            // stops the redraw.
            var list = new Dictionary<int, DexRequestResponse.DexEntry>();
            foreach (var item in LastServerResponse.Data.Entries)
            {
                list.Add(item.Sprite, item);
            }

            int owned = 0;
            for (int i = 1; i <= LastServerResponse.Data.Total; i++)
            {
                DexRequestResponse.DexEntry dexEntry;
                // TryGetValue fills dexEntry when the number is known; otherwise a placeholder is
                // built for that slot.
                if (!list.TryGetValue(i, out dexEntry))
                    dexEntry = new DexRequestResponse.DexEntry()
                    {
                        Name = "???",
                        Sprite = i,
                        Seen = false,
                        Owned = DexRequestResponse.DexEntry.OwnedEnum.No,
                    };
                
                var row = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
                row.GetComponent<UIDexEntry>().Set("" + dexEntry.Sprite, dexEntry.Name, dexEntry.Sprite + "", dexEntry.Seen, dexEntry.Elements, dexEntry.Owned != DexRequestResponse.DexEntry.OwnedEnum.No);

                if (dexEntry.Owned != DexRequestResponse.DexEntry.OwnedEnum.No)
                    owned++;

                // dexEntry is declared inside the loop body, so each lambda keeps its own row's
                // entry and not the last one.
                row.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    if (dexEntry.Owned != DexRequestResponse.DexEntry.OwnedEnum.No)
                        OnSelectItem(dexEntry);
                });  
            }

            
            // Seen and completion both count the entries the server returned, whatever their Seen
            // flag. For example, 37 returned out of a Total of 151 gives 100 × 37 / 151 = 24.5,
            // which the int cast cuts to 24%.
            UIVisti.text = list.Count + "/" + LastServerResponse.Data.Total;
            UICatturati.text = owned + "/" + LastServerResponse.Data.Total;
            UICompletamento.text = (int)(100f * ((float)list.Count / (float)LastServerResponse.Data.Total)) + "%";
        }

        LoadingPanel.SetVisible(false);
    }

    protected override void ClearUI()
    {
        // Detaches each child before Destroy so childCount drops right away and the loop ends.
        while (Container.childCount > 0)
        {
            var child = Container.GetChild(0);

            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

}
