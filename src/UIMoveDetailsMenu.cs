/*
 * Fills the move detail panel with the move's name, description, power, accuracy and a type label
 * with a colored background. It then makes the panel visible through the `UIToggler` on the same
 * object.
 */
using System;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIMoveDetailsMenu : MonoBehaviour
{
	public Text UITitle;
	public Text UIType;
	public Image UITypeBackground;
	public Text UIDescription;
	public Text UIPower;
	public Text UIAccurancy;

	public Move Move
	{
		get;
		set;
	}

	public void SetMove(Move m)
	{
		this.UITitle.text = m.Name;
		if (string.IsNullOrEmpty(m.Description))
		{
			this.UIDescription.text = "<i>Descrizione non disponibile</i>";
		}
		else
		{
			this.UIDescription.text = m.Description;
		}
		// Status moves always show "--" for power. Other moves show "--" only when `Power` is -1.
		if (m.Category == Move.CategoryEnum.Status)
		{
			this.UIPower.text = "<i>Potenza</i>: --";
		}
		else
		{
			this.UIPower.text = "<i>Potenza</i>: " + ((m.Power != -1) ? (m.Power.ToString() ?? string.Empty) : "--");
		}
		// An accuracy of 0 shows "--". Otherwise the value is printed with a percent sign, for
		// example "85 %".
		this.UIAccurancy.text = "<i>Precisione</i>: " + ((m.Accurancy != 0f) ? (m.Accurancy + " %") : "--");
		// The type label and background are optional and skipped when not assigned.
		if (this.UIType != null)
		{
			this.UIType.text = m.Element.Name;
		}
		if (this.UITypeBackground != null)
		{
			this.UITypeBackground.color = this.GetColorFromHex(m.Element.ColorHex);
		}
		base.GetComponent<UIToggler>().SetVisible(true);
	}

	/// <summary>
	/// Adds a missing "#" before parsing and falls back to white when the hex cannot be parsed.
	/// </summary>
	private Color GetColorFromHex(string Hex)
	{
		Color result;
		if (ColorUtility.TryParseHtmlString((!Hex.StartsWith("#")) ? ("#" + Hex) : Hex, out result))
		{
			return result;
		}
		return Color.white;
	}
}
