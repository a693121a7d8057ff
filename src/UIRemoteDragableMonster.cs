/*
 * Reorders a monster in the squad or the box by asking the server first and moving the UI entry
 * only after the server agrees. Each request is a coroutine started by name from a button handler,
 * and a working flag keeps requests on the same entry from overlapping. Listeners are told when
 * network activity starts and ends, when a move succeeds with the old and new slots, and when it
 * fails with a message.
 */
using static ServerScript;
using UnityEngine;

public class UIRemoteDragableMonster : UIDragable
{
    /// <summary>
    /// Chooses whether requests go to the box ordering call or the squad ordering call.
    /// </summary>
    public bool IsBox;
    public string MonsterId
    {
        get;
        set;
    }

    /// <summary>
    /// Set while the server call runs; a new request on this entry during that time returns at
    /// once.
    /// </summary>
    private bool working = false;

    /// <summary>
    /// OnError is invoked without a null check, so a listener must be attached before any request
    /// runs.
    /// </summary>
    public event System.Action<Transform, string> OnError;
    public event System.Action<bool> OnNetwork;
    /// <summary>
    /// Receives the slot before the move and the slot after it.
    /// </summary>
    public event System.Action<int, int> OnSuccess;

    public void StartRequestMoveUp()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine("RequestMoveUp");
    }

    public void StartSendToTop()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine("SendToTop");
    }

    public void StartRequestMoveDown()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine("RequestMoveDown");
    }

    /// <summary>
    /// Moves the monster to slot 0. An entry already at slot 0, or one with no parent, does
    /// nothing.
    /// </summary>
    public System.Collections.IEnumerator SendToTop()
    {
        if (working || transform.parent == null)
            yield break;

        UpdateSlot();

        if (SlotNumber <= 0)
            yield break;

        if (OnNetwork != null)
            OnNetwork(true);
        working = true;
        // Keeps the slot the request started from, so OnSuccess reports it even after the entry
        // has moved.
        int copySlot = SlotNumber;


        var response = new BattleClient.Remote.ServerResponseHolder<bool?>();

        if (IsBox)
            yield return Server.OrderBox(Identity.Id, MonsterId, 0, response);
        else
            yield return Server.OrderSquad(Identity.Id, MonsterId, 0, response);


        working = false;
        if (OnNetwork != null)
            OnNetwork(false);


        // There are three outcomes. An error passes its message on, a false result means the
        // server refused the move, and a null result is reported as a general failure.
        if (response.IsError())
            OnError(transform, response.Error);
        else if (response.Data != null)
        {
            if (response.Data.Value)
            {
                MoveTo(0);
                if (OnSuccess != null)
                    OnSuccess(copySlot, 0);
            }
            else
            {
                OnError(transform, "Non ti è permesso spostare questo Pokémon");
            }
        }
        else
        {
            OnError(transform, "Operazione fallita.");
        }
    }
    /// <summary>
    /// Asks the server to move the monster one slot higher. From slot 3 the target sent is 2 and
    /// OnSuccess gets (3, 2); an entry at slot 0 does nothing.
    /// </summary>
    public System.Collections.IEnumerator RequestMoveUp()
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
        if (IsBox)
            yield return Server.OrderBox(Identity.Id, MonsterId, copySlot - 1, response);
        else
            yield return Server.OrderSquad(Identity.Id, MonsterId, copySlot - 1, response);

        working = false;
        if (OnNetwork != null)
            OnNetwork(false);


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
                OnError(transform, "Non ti è permesso spostare questo Pokémon");
            }
        }
        else
        {
            OnError(transform, "Operazione fallita.");
        }
    }

    /// <summary>
    /// Asks for one slot lower. A negative slot or the parent's last child stops here, so with 5
    /// siblings, slot 4 cannot move down.
    /// </summary>
    public System.Collections.IEnumerator RequestMoveDown()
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
        if (IsBox)
            yield return Server.OrderBox(Identity.Id, MonsterId, copySlot + 1, response);
        else
            yield return Server.OrderSquad(Identity.Id, MonsterId, copySlot + 1, response);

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
                OnError(transform, "Non ti è permesso spostare questo Pokémon");
            }
        }
        else
        {
            OnError(transform, "Operazione fallita.");
        }
    }

}
