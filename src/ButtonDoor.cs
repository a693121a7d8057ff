/*
 * Shows a dungeon door's icon and name on a button, and keeps the door descriptor in Door for the
 * click handler.
 */
using BattleLib.Protocol.Game;
using UnityEngine;
using UnityEngine.UI;

public class ButtonDoor : MonoBehaviour
{
    public Image Image;
    public Text Text;
    public Button ButtonReference;
    public MultiRoomDungeonProtocolResponse.DoorDescriptior Door { get; private set; }

    public void SetElement(MultiRoomDungeonProtocolResponse.DoorDescriptior Item)
    {
        Door = Item;
        // When the icon name is missing or empty, the "0.png" door icon is used instead.
        if (string.IsNullOrEmpty(Item.Icon))
        {
            Image.sprite = GameResources.Load<Sprite>("Sprites/Icons/Doors/" + "0.png");
        }
        else
        {
            Image.sprite = GameResources.Load<Sprite>("Sprites/Icons/Doors/" + Item.Icon + ".png");
        }
        Text.text = Item.Name;
    }
}
