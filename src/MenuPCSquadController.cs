/*
 * Fetches the player's squad and box monsters from the server and keeps one list row per monster
 * under each container. A row is reused when a child's name matches a monster Id, and a row is
 * destroyed when its name no longer appears in the data. UpdateData has to run before UpdateUI,
 * because UpdateUI reads the two response holders that UpdateData fills. When ContainerSquad is
 * unset, the squad request and the squad list are skipped. Selecting a row opens
 * MonstersActionPanel, and the panel's box-update callback starts OpenCoroutine again. Drag
 * components on the rows report loading state, errors and slot swaps back into the cached lists.
 */
using BattleClient.Remote;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu controller.
/// Handle menus for the game.
/// </summary>
public class MenuPCSquadController : BasicController
{
    /// <summary>
    /// OpenSquad uses this picker, and every monster chosen from it opens the action panel as a
    /// squad member, not a box one.
    /// </summary>
    public MenuSquadController SquadPicker;

    /// <summary>
    /// Box rows always go here, while squad rows are built only when ContainerSquad is set; both
    /// lists use ListItemPrefab, which needs UISquadElement and Button, and may have
    /// UIRemoteDragableMonster.
    /// </summary>
    public Transform ContainerBox;
    public Transform ContainerSquad;
    public Transform ListItemPrefab;
    /// <summary>
    /// Stays null until UpdateData assigns it, which is why UpdateUI checks it for null; its
    /// SquadCounter is handed to the action panel on every selection.
    /// </summary>
    private ServerResponseHolder<BattleClient.Remote.Server.BoxDescription> LastServerBoxResponse;
    private ServerResponseHolder<List<BattleLib.Core.Monster>> LastServerSquadResponse;


    #region Unity Inspector

    /// <summary>
    /// The monsters action panel.
    /// </summary>
    public MonsterBoxPanel MonstersActionPanel;

    #endregion


    #region IMenuController implementation

    /// <summary>
    /// Sets the data for UI.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetDataForUI(string data)
    {
        
    }

    /// <summary>
    /// Updates the data.
    /// </summary>
    /// <returns>The data.</returns>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);

        // The holder is created even when there is no squad container, so it is never null after
        // UpdateData and the guard in UpdateUI can rely on ContainerSquad alone.
        this.LastServerSquadResponse = new ServerResponseHolder<List<BattleLib.Core.Monster>>();
        if (ContainerSquad != null)
        {
            yield return ServerScript.Server.GetSquad(ServerScript.Identity.Id, this.LastServerSquadResponse);

            // Only a successful reply replaces the identity's squad Ids, in server order; after an
            // error the previous Ids are kept.
            if (!this.LastServerSquadResponse.IsError())
            {
                ServerScript.Identity.Squad.Clear();
                foreach (var m in this.LastServerSquadResponse.Data)
                    ServerScript.Identity.Squad.Add(m.Id);
            }
        }
        
        this.LastServerBoxResponse = new ServerResponseHolder<BattleClient.Remote.Server.BoxDescription>();
        // The box request runs even if the squad request failed; both errors are reported later by
        // UpdateUI.
        yield return ServerScript.Server.GetMonstersInBox(ServerScript.Identity.Id, this.LastServerBoxResponse);
    }

    /// <summary>
    /// On select item.
    /// </summary>
    /// <param name="m">M.</param>
    protected virtual void OnSelectItem(BattleLib.Core.Monster m, bool IsBox)
    {
        // Reads the last box response, so a row can only be selected after a successful box load.
        this.MonstersActionPanel.SetMonsterToShow(this.LastServerBoxResponse.Data.SquadCounter, m, IsBox);
        // Plain assignment replaces any earlier handler, so repeated selections never stack reload
        // callbacks.
        this.MonstersActionPanel.OnBoxUpdate = OnBoxUpdate;
        this.MonstersActionPanel.Open();
    }

    private void OnBoxUpdate()
    {
        StartCoroutine(OpenCoroutine());
    }

    /// <summary>
    /// Opens the squad.
    /// </summary>
    public void OpenSquad()
    {
        SystemAudio.Instance.PlayCursor();
        SquadPicker.OpenForSelection(delegate (BattleLib.Core.Monster m)
        {
            OnSelectItem(m, false);
        });
    }


    /// <summary>
    /// Updates the UI.
    /// Goal: Update all UI and put it on the menu.
    /// </summary>
    /// <returns>Loop value</returns>
    protected override IEnumerator UpdateUI()
    {
        // The squad error is checked only when the squad list exists, matching the condition under
        // which UpdateData made the request.
        if (ContainerSquad != null && LastServerSquadResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }
        // On either error the message stays for four seconds and the menu closes, with no rows
        // touched.
        if (LastServerBoxResponse == null || LastServerBoxResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }
        
        
        if (ContainerSquad != null)
        {
            foreach (var m in this.LastServerSquadResponse.Data)
            {
                // Rows are keyed by their object name, which is set to the monster Id, so an
                // existing row is only rebound to fresh data.
                Transform obj = this.ContainerSquad.Find(m.Id);
                if (obj == null)
                {
                    obj = Instantiate(ListItemPrefab, this.ContainerSquad.position, Quaternion.identity, this.ContainerSquad);
                    obj.name = m.Id;

                    RectTransform position = obj.GetComponent<RectTransform>();

                    obj.GetComponent<UISquadElement>().SetElement(m);
                    

                    UIRemoteDragableMonster dragable = obj.GetComponent<UIRemoteDragableMonster>();
                    if (dragable != null)
                    {
                        dragable.MonsterId = m.Id;
                        dragable.IsBox = false;
                        dragable.OnNetwork += delegate (bool state)
                        {
                            LoadingPanel.SetVisible(state);
                        };
                        dragable.OnError += delegate (Transform sender, string error)
                        {
                            SetMessage("Si è verificato un errore durante lo spostamento del Pokémon, riprova.");
                        };
                        // Swaps the two cached entries so the list follows the server's new order
                        // without a refetch; for example, OldSlot 0 and NewSlot 2 turn [A,B,C]
                        // into [C,B,A]. The rows themselves are not moved here.
                        dragable.OnSuccess += delegate (int OldSlot, int NewSlot)
                        {
                            var list = LastServerSquadResponse.Data;
                            var monsterOld = list[OldSlot];
                            list[OldSlot] = list[NewSlot];
                            list[NewSlot] = monsterOld;
                        };
                    }
                    obj.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // Reads IsBox at click time, so a later change to the drag component's
                        // flag is reflected; a row without one is a squad row.
                        OnSelectItem(m, dragable != null && dragable.IsBox);
                    });
                }
                else
                {
                    obj.GetComponent<UISquadElement>().SetElement(m);
                }
            }

            // Deallocate missing monsters
            for (int i = 0; i < this.ContainerSquad.childCount; i++)
            {
                Transform objToClean = this.ContainerSquad.GetChild(i);
                // Detaching before Destroy drops childCount at once, because Destroy waits until
                // the end of the frame; i-- then revisits the index now holding the next child.
                if (LastServerSquadResponse.Data.Where(x => x.Id == objToClean.name).Count() == 0)
                {
                    objToClean.SetParent(null);
                    Destroy(objToClean.gameObject);
                    i--;
                }
            }
        }

        foreach (var m in this.LastServerBoxResponse.Data.Monsters)
        {
            Transform obj = this.ContainerBox.Find(m.Id);
            if (obj == null)
            {

                obj = Instantiate(ListItemPrefab, this.ContainerBox.position, Quaternion.identity, this.ContainerBox);
                obj.name = m.Id;

                RectTransform position = obj.GetComponent<RectTransform>();

                obj.GetComponent<UISquadElement>().SetElement(m);

                UIRemoteDragableMonster dragable = obj.GetComponent<UIRemoteDragableMonster>();
                if (dragable != null)
                {
                    dragable.MonsterId = m.Id;
                    dragable.IsBox = true;
                    dragable.OnNetwork += delegate (bool state)
                    {
                        LoadingPanel.SetVisible(state);
                    };
                    dragable.OnError += delegate (Transform sender, string error)
                    {
                        SetMessage("Si è verificato un errore durante lo spostamento del Pokémon, riprova.");
                    };
                    dragable.OnSuccess += delegate (int OldSlot, int NewSlot)
                    {
                        var list = LastServerBoxResponse.Data.Monsters;
                        var monsterOld = list[OldSlot];
                        list[OldSlot] = list[NewSlot];
                        list[NewSlot] = monsterOld;
                    };
                }
                obj.GetComponent<Button>().onClick.AddListener(delegate
                {
                    // A box row without a drag component still counts as a box monster, unlike a
                    // squad row.
                    OnSelectItem(m, dragable == null || dragable.IsBox);
                });
            }
            else
            {
                obj.GetComponent<UISquadElement>().SetElement(m);
            }
        }

        // Deallocate missing monsters
        for (int i = 0; i < this.ContainerBox.childCount; i++)
        {
            Transform objToClean = this.ContainerBox.GetChild(i);
            if (LastServerBoxResponse.Data.Monsters.Where(x => x.Id == objToClean.name).Count() == 0)
            {
                objToClean.SetParent(null);
                Destroy(objToClean.gameObject);
                i--;
            }
        }
        

        // The loading panel is hidden here only on success; on the error paths the whole menu is
        // closed instead.
        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// Clears the UI.
    /// Goal: Clear all UI before updating it.
    /// </summary>
    protected override void ClearUI()
    {
        
    }

    #endregion
}
