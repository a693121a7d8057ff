/*
 * Holds one badge's text and image, fills each only when its reference is assigned, and lets the
 * badge destroy its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlashBadgeController : MonoBehaviour
{
    public Text UIText;
    public Image UIImage;
    
    public void Set(string Text, Sprite Sprite)
    {
        if (this.UIText != null)
        {
            this.UIText.text = Text;
        }
        if (this.UIImage != null)
        {
            this.UIImage.sprite = Sprite;
        }
    }

    public void DestroyBadge()
    {
        Destroy(this.gameObject);
    }
}
