using UnityEngine;

/// <summary>
/// Copies another renderer's sprite each frame; fromRender must be assigned or Update throws.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class FollowSprite : MonoBehaviour
{
    public SpriteRenderer fromRender;

    private SpriteRenderer renderer;
    
    // Start is called before the first frame update
    void Start()
    {
        this.renderer = this.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        this.renderer.sprite = this.fromRender.sprite;
    }
}
