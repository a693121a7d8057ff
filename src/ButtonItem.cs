/*
 * Shows a bag item's icon, name, quantity and description on a button, and enables the button only
 * for usable items.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonItem : MonoBehaviour
{
    public RawImage Image;
    public Text Text;
    public Button ButtonReference;
    public BagItemDescriptor Item { get; private set; }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetElement(BagItemDescriptor Item)
    {
        this.Item = Item;
        // When the icon name is missing or empty, the "0" item icon is used.
        if (string.IsNullOrEmpty(Item.Icon))
        {
            Image.texture = GameResources.Load<Texture>("Sprites/Icons/Items/" + "0");
        }
        else
        {
            Image.texture = GameResources.Load<Texture>("Sprites/Icons/Items/" + Item.Icon);
        }
        // For Name "Potion" and Quantity 3, the first line reads "Potion x3" and the description
        // follows on the next line.
        Text.text = Item.Name + " x" + Item.Quantity + "\n" + Item.Description;
        ButtonReference.interactable = Item.Usable;


    }
}
