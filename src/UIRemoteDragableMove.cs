/*
 * Reorders one move of a monster by asking the server first and moving the UI entry only after it
 * agrees, with the same working flag, events and outcome handling as the monster entries. Unlike
 * those, the server call names both the current slot and the target slot.
 */
using static ServerScript;
using System.Collections;
using UnityEngine;

public class UIRemoteDragableMove : UIDragable
{
    /// <summary>
    /// Identifies the monster whose moves are being reordered; it is sent with every request.
    /// </summary>
    public string MonsterId
    {
        get;
        set;
    }

    /// <summary>
    /// Set while the server call runs, so a second request on this entry during that time returns
    /// at once.
    /// </summary>
    private bool working = false;

    public event System.Action<Transform, string> OnError;
    public event System.Action<bool> OnNetwork;
    public event System.Action<int, int> OnSuccess;

    public void StartRequestMoveUp()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine("RequestMoveUp");
    }

    public void StartRequestMoveDown()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine("RequestMoveDown");
    }

    /// <summary>
    /// Moving up from slot 2 sends (2, 1) to the server and, on success, reports (2, 1) to
    /// OnSuccess. Slot 0, or an entry with no parent, does nothing.
    /// </summary>
    public IEnumerator RequestMoveUp()
    {
        if (working || transform.parent == null)
            yield break;

        UpdateSlot();

        if (SlotNumber <= 0)
            yield break;

        if (OnNetwork != null)
            OnNetwork(true);
        working = true;
        int copySlot = SlotNumber;

        var response = new BattleClient.Remote.ServerResponseHolder<bool?>();
        yield return Server.OrderMonstersMove(Identity.Id, MonsterId, copySlot, copySlot - 1, response);

        working = false;
        if (OnNetwork != null)
            OnNetwork(false);


        // An error passes its message on, a false result means the server refused, and a null
        // result is a general failure; in every failure case the UI order is left unchanged.
        if (response.IsError())
            OnError(transform, response.Error);
        else if (response.Data != null)
        {
            if (response.Data.Value)
            {
                MoveUp();
                if (OnSuccess != null)
                    OnSuccess(copySlot, copySlot - 1);
            }
            else
            {
                OnError(transform, "Non ti è permesso spostare questa mossa");
            }
        }
        else
        {
            OnError(transform, "Operazione fallita.");
        }
    }

    /// <summary>
    /// Refuses a negative slot and the parent's last child, so with four moves listed, slot 3
    /// cannot go lower.
    /// </summary>
    public IEnumerator RequestMoveDown()
    {
        if (working || transform.parent == null)
            yield break;

        UpdateSlot();

        Transform originalParent = transform.parent;

        if (SlotNumber < 0 || SlotNumber == originalParent.childCount - 1)
            yield break;

        if (OnNetwork != null)
            OnNetwork(true);
        working = true;
        int copySlot = SlotNumber;

        var response = new BattleClient.Remote.ServerResponseHolder<bool?>();

        yield return Server.OrderMonstersMove(Identity.Id, MonsterId, copySlot, copySlot + 1, response);


        working = false;
        if (OnNetwork != null)
            OnNetwork(false);

        if (response.IsError())
            OnError(transform, response.Error);
        else if (response.Data != null)
        {
            if (response.Data.Value)
            {
                MoveDown();
                if (OnSuccess != null)
                    OnSuccess(copySlot, copySlot + 1);
            }
            else
            {
                OnError(transform, "Non ti è permesso spostare questa mossa");
            }
        }
        else
        {
            OnError(transform, "Operazione fallita.");
        }
    }

}
