/*
 * Fills the dex detail panel with a padded number, name, large sprite, description and caught
 * marker. It also shows one colored panel for each element type. The first two type colors become
 * the top corners of the background gradient. The panel is shown through `UIToggler` only after
 * every field is set.
 */
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIDexMenu : MonoBehaviour
{
	public Text UIName;
	public Text UIDescription;
	public Text UINumber;
	public Image UIImage;
	public Transform[] UITypesPanels;
	public Transform UICaught;
	public UIToggler UIToggler;
	public UICornersGradient GradientPanel;

	public void Show(string No, string Name, string Sprite, bool IsCaught, Element[] elements, string Description)
	{
		// Numbers shorter than three characters are zero-padded, so "7" gives "#007" and "42"
		// gives "#042". Longer numbers keep their digits, so "1234" gives "#1234".
		string text = "#";
		if (No.Length == 1)
		{
			text = text + "00" + No;
		}
		else if (No.Length == 2)
		{
			text = text + "0" + No;
		}
		else if (No.Length == 3)
		{
			text += No;
		}
		else
		{
			text = "#" + No;
		}
		// The gradient stays white on both corners when there are no types.
		Color leftColor = Color.white;
		Color rightColor = Color.white;
		this.UINumber.text = text;
		this.UIName.text = Name;
		this.UIImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + Sprite);
		this.UIDescription.text = Description;
		this.UICaught.gameObject.SetActive(IsCaught);
		// Panels beyond the number of elements are hidden. Extra elements beyond the number of
		// panels are not shown.
		for (int i = 0; i < this.UITypesPanels.Length; i++)
		{
			if (i < elements.Length)
			{
				this.UITypesPanels[i].gameObject.SetActive(true);
				Color typeColor;
				// The hex is parsed as given, with no "#" added, and a value that cannot be parsed
				// falls back to white.
				if (ColorUtility.TryParseHtmlString(elements[i].ColorHex, out typeColor))
				{
					this.UITypesPanels[i].GetComponent<Image>().color = typeColor;
				}
				else
				{
					this.UITypesPanels[i].GetComponent<Image>().color = Color.white;
				}
				// With one type both corners take its color. With two or more, the right corner
				// takes the second type's color.
				if (i == 0)
				{
					leftColor = this.UITypesPanels[i].GetComponent<Image>().color;
					rightColor = leftColor;
				}
				else if (i == 1)
				{
					rightColor = this.UITypesPanels[i].GetComponent<Image>().color;
				}
				this.UITypesPanels[i].GetComponentInChildren<Text>().text = elements[i].Name;
			}
			else
			{
				this.UITypesPanels[i].gameObject.SetActive(false);
			}
		}
		this.GradientPanel.m_topLeftColor = leftColor;
		this.GradientPanel.m_topRightColor = rightColor;
		this.UIToggler.Show();
	}
}
