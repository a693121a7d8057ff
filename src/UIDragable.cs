/*
 * Reorders a UI element among its siblings under the same parent. `MoveTo`, `MoveUp` and
 * `MoveDown` each swap this element with one other sibling. Each first calls `UpdateSlot` to
 * refresh `SlotNumber` from the current sibling index. It then rebuilds the child order by
 * detaching every child and re-adding them in the new order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDragable : MonoBehaviour
{
	/// <summary>
	/// Holds this element's sibling index as of the last `UpdateSlot`, or -1 when it has no parent.
	/// </summary>
	protected int SlotNumber = -1;

	/// <summary>
	/// Swaps positions with the sibling at `newSlot` rather than inserting. For example, children
	/// [A,B,C,D] with B.MoveTo(3) become [A,D,C,B]. `newSlot` must lie between 0 and childCount-1
	/// or the list indexer throws.
	/// </summary>
	public void MoveTo(int newSlot)
	{
		UpdateSlot();
		if (base.transform.parent == null)
		{
			return;
		}
		if (SlotNumber == newSlot)
		{
			return;
		}
		Transform parent = base.transform.parent;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			list.Add(parent.GetChild(i));
		}
		// Detaching all children first means each `SetParent` below appends the child as the last
		// sibling, so the final order follows the list.
		parent.DetachChildren();
		Transform displaced = list[newSlot];
		list[newSlot] = base.transform;
		list[SlotNumber] = displaced;
		foreach (Transform child in list)
		{
			child.SetParent(parent);
		}
	}

	public void MoveUp()
	{
		UpdateSlot();
		if (base.transform.parent == null)
		{
			return;
		}
		// Already the first child, so there is nothing to swap with.
		if (SlotNumber == 0)
		{
			return;
		}
		Transform parent = base.transform.parent;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			list.Add(parent.GetChild(i));
		}
		parent.DetachChildren();
		Transform displaced = list[SlotNumber - 1];
		list[SlotNumber - 1] = base.transform;
		list[SlotNumber] = displaced;
		foreach (Transform child in list)
		{
			child.SetParent(parent);
		}
	}

	public void MoveDown()
	{
		UpdateSlot();
		if (base.transform.parent == null)
		{
			return;
		}
		Transform parent = base.transform.parent;
		// Already the last child, so there is nothing to swap with.
		if (SlotNumber == parent.childCount - 1)
		{
			return;
		}
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			list.Add(parent.GetChild(i));
		}
		parent.DetachChildren();
		Transform displaced = list[SlotNumber + 1];
		list[SlotNumber + 1] = base.transform;
		list[SlotNumber] = displaced;
		foreach (Transform child in list)
		{
			child.SetParent(parent);
		}
	}

	/// <summary>
	/// Call this before relying on `SlotNumber`, since sibling indices change whenever any sibling
	/// moves.
	/// </summary>
	public void UpdateSlot()
	{
		if (base.transform.parent != null)
		{
			SlotNumber = base.transform.GetSiblingIndex();
		}
		else
		{
			SlotNumber = -1;
		}
	}
}
