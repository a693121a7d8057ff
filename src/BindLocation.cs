using UnityEngine;

public class BindLocation : MonoBehaviour
{

    public Transform Target;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void FixedUpdate()
    {
        // With no target the object stays where it last was.
        if (Target != null)
        {
            // Follows in FixedUpdate, so the position changes at the physics rate, not every
            // rendered frame.
            this.transform.position = Target.position;
        }
    }
}
