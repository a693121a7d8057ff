/*
 * Fills one entry of the dex list with its number, name, small sprite and caught marker. Entries
 * that have not been seen are tinted with `DisabledColor`.
 */
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIDexEntry : MonoBehaviour
{
	public Text UIName;
	public Image UIImage;
	public Image UICaught;
	public Color DisabledColor;

	public bool IsSeen
	{
		get;
		private set;
	}

	public Element[] Elements
	{
		get;
		private set;
	}

	public void Set(string No, string Name, string Sprite, bool IsSeen, Element[] elements, bool IsCaught)
	{
		// Two spaces separate number and name, and the number is shown as passed, unpadded, for
		// example "#25  Name".
		this.UIName.text = "#" + No + "  " + Name;
		this.UIImage.sprite = GameResources.Load<Sprite>("Sprites/HS/ConstSize/" + Sprite);
		// The sprite is loaded either way, so an unseen entry still shows its shape in the
		// disabled tint.
		if (IsSeen)
		{
			this.UIImage.color = Color.white;
		}
		else
		{
			this.UIImage.color = DisabledColor;
		}
		this.UICaught.gameObject.SetActive(IsCaught);
	}
}
