/*
 * Keeps badges as children of this transform: Push spawns a badge from the prefab or re-parents an
 * existing transform, and Clear destroys every child.
 */
using UnityEngine;

public class FlashBadgesController : MonoBehaviour
{
    public Transform FlashBadgePrefab;

    public FlashBadgeController Push(string Title, string Icon)
    {
        var obj = Instantiate(FlashBadgePrefab, Vector3.zero, Quaternion.identity, this.transform);
        var script = obj.GetComponent<FlashBadgeController>();
        var sprite = GameResources.Load<Sprite>(Icon);
        script.Set(Title, sprite);
        return script;
    }

    public Transform Push(Transform obj)
    {
        obj.parent = this.transform;
        
        return obj;
    }

    public void Clear()
    {
        // Detaching each child drops childCount at once, since Destroy only takes effect at frame
        // end.
        while (this.transform.childCount > 0)
        {
            var t = this.transform.GetChild(0);
            t.SetParent(null);
            Destroy(t.gameObject);
        }
    }
}
