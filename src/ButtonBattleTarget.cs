/*
 * Fills a battle-target button with a party member's icon, name, level and HP bar, and keeps the
 * target identifiers passed along with it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonBattleTarget : MonoBehaviour
{
    public List<string> Targets = new List<string>();
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetElement(PartyElementDescriptor partyElementDescriptor, params string[] targets)
    {
        // Targets is replaced rather than appended to, so a reused button holds only the targets
        // from the latest call.
        Targets.Clear();
        Targets.AddRange(targets);

        // When the sprite index is zero or less, no icon is loaded and the RawImage keeps its
        // previous texture.
        if (partyElementDescriptor.SpriteIndex > 0)
        {
            this.transform.Find("Icon").GetComponent<RawImage>().texture = GameResources.Load<Texture>("Sprites/Icons/Monsters/" + partyElementDescriptor.SpriteIndex);
        }

        this.transform.Find("Text").GetComponent<Text>().text = partyElementDescriptor.DisplayName;
        this.transform.Find("Level").GetComponent<Text>().text = "Lv. " + partyElementDescriptor.Level;

        var HpBar = this.transform.Find("HpBar").GetComponent<BarController>();
        HpBar.Value = partyElementDescriptor.Hp;
        HpBar.Max = partyElementDescriptor.MaxHp;
    }
}
