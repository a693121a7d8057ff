/*
 * Lists up to Buttons.Length moves and passes the picked slot index to a callback given to
 * OpenForSelection.
 */
using System.Collections;
using System;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuMoveSlotSelector: BasicController
{
    private Action<int> OpenForSelectionCallback;
    public Move[] Moves;
    public UIMoveButton[] Buttons;

    public override void Open()
    {
        OpenForSelectionCallback = null;
        base.Open();
    }


    /// <summary>
    /// Open clears the callback, so it must run before cb is stored.
    /// </summary>
    public void OpenForSelection( Action<int> cb)
    {
        Open();
        OpenForSelectionCallback = cb;
    }

    /// <summary>
    /// Needs the selector to be opened through OpenForSelection, because a plain Open leaves the
    /// callback null.
    /// </summary>
    public void SetSelection(int sel)
    {
        SystemAudio.Instance.PlayCursor();
        MenuToggler.Hide();
        OpenForSelectionCallback(sel);
    }

    public class SlotDefinition {
        public string Name;
        public string PPString;
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        yield break;
    }

    protected override void ClearUI()
    {
        for (int i = 0; i < Buttons.Length ; i++)
        {
            // For example, with four buttons and two moves, buttons 0 and 1 show moves and 2 and 3
            // are hidden.
            if (i < Moves.Length)
                Buttons[i].SetMove(Moves[i]);
            Buttons[i].gameObject.SetActive(i < Moves.Length); 
        }
    }

    public override void SetDataForUI(string data)
    {

    }
}
