/*
 * Blinks the attached Image between fully transparent and white every quarter second. The object
 * hides itself when any touch ends or the left mouse button is released.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageBlink : MonoBehaviour
{
    /// <summary>
    /// Starts at zero so the first Update toggles the colour at once.
    /// </summary>
    private float blinkTime = 0;
    private Image Image;
    static Color alpha = new Color(0, 0, 0, 0);
    static Color white = Color.white;
    // Start is called before the first frame update
    void Start()
    {
        this.Image = this.GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        this.blinkTime -= Time.deltaTime;
        if(this.blinkTime <= 0)
        {
            // Any colour other than exact transparent, including the Image's starting colour,
            // switches to transparent first.
            if(this.Image.color == ImageBlink.alpha)
            {
                this.Image.color = ImageBlink.white;
            }
            else
            {
                this.Image.color = ImageBlink.alpha;
            }

            this.blinkTime = 0.25f;
        }

        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Ended)
            {
                this.gameObject.SetActive(false);
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            this.gameObject.SetActive(false);
        }

    }
}
