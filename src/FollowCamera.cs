/*
 * Follows the Player-tagged object each LateUpdate by default, or another Target when one is
 * assigned. For the player, the camera snaps behind the player's facing at Distance, adds Offset
 * and tilts down 25 degrees. For other targets, it eases toward a point behind along its own
 * forward, adding TargetOffset. ClearTarget, also run on enable, returns to the player and places
 * the camera behind it at once.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public Transform Target;
    private GameObject PlayerObject;
    public MenuEntityPreview EntityPreviewMenu;
    public Vector3 Offset = new Vector3(0, 5, -15);
    public Vector3 TargetOffset = new Vector3(0, 5, 0);
    public float Distance = 20.0f;
    public float Speed = 5;
    public float TurnSpeed = 60;

    public void ClearTarget()
    {
        Target = null;
        if (this.PlayerObject != null)
        {
            transform.position = PlayerObject.transform.position - (PlayerObject.transform.forward * Distance) + Offset;
        }
    }

    void OnEnable()
    {
        this.ClearTarget();
    }
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (PlayerObject == null)
        {
            // Looked up lazily by tag, so a player spawned later is still found; while none exists
            // and no Target is set, the camera stays put.
            PlayerObject = GameObject.FindGameObjectWithTag("Player");
        }
        if (Target == null && PlayerObject != null)
        {
            Target = PlayerObject.transform;
        }
        if (Target == null)
        {
            return;
        }

        Vector3 realTargetOffset = TargetOffset;
        Vector3 realForward = transform.forward;
        if (PlayerObject != null && Target == PlayerObject.transform)
        {
            realTargetOffset = Offset;
            realForward = PlayerObject.transform.forward;
        }

        Vector3 newPos = Target.transform.position - realForward * Distance + realTargetOffset;
        if (PlayerObject != null && Target == PlayerObject.transform)
        {
            transform.forward = Target.transform.forward;
            transform.Rotate(25, 0, 0);
            transform.position = newPos;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * Speed);
        }
    }
}
