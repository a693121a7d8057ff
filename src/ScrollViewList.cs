using UnityEngine;

/// <summary>
/// Holds list layout values in inspector fields only.
/// </summary>
public class ScrollViewList : MonoBehaviour
{
    public Transform PrefabInstance;
    public float ListItemX = 16;
    public float ListItemHeight = 40;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
