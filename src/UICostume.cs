/*
 * Shows a trainer costume by loading the named sprite from the overworld trainers folder into one
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICostume : MonoBehaviour
{
    public Image UIImage;

    public void SetElement(string onlyTheCostumeNameWithoutPath)
    {
        this.UIImage.sprite = GameResources.Load<Sprite>("Overworld/Trainers/" + onlyTheCostumeNameWithoutPath);
    }
}
