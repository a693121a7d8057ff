using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the download progress of the asset bundles, from 0 to 1, as the fill of an Image.
/// </summary>
public class AssetsLoaderBar : MonoBehaviour
{
    public Image Fill;

    public float Value
    {
        set { Fill.fillAmount = Mathf.Clamp01(value); }
    }
}
