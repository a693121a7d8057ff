using UnityEngine;

/// <summary>
/// Turns this transform about the vertical axis by horizontal swipes only.
/// </summary>
public class SwipeWithTouch : MonoBehaviour
{
    private Vector3 firstpoint;        // Change coordinates on swipe Started
    private Vector3 secondpoint;        // Change coordinates on swipe Ended   
    private float xAngle;              // Angle on which we Rotate our screen
    private float yAngle;
    private float xAngTemp;
    private float yAngTemp;

    private FollowCamera Camera;

    public void Start()
    {
        xAngle = 0.0f;
        yAngle = 0.0f;
        transform.rotation = Quaternion.Euler(yAngle, xAngle, 0.0f);

        Camera = FindObjectOfType<FollowCamera>();
    }

    public void Update()
    {
        // If at location a touch occurs
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                // the any point between Fing Swipe Start, and swipe is finished, because as calculating the
                // distance where swiping started and ended
                firstpoint = Input.GetTouch(0).position;
                // Remembers the angles at touch start so a move adds to them, not to the previous
                // frame.
                xAngTemp = xAngle; yAngTemp = yAngle;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                secondpoint = Input.GetTouch(0).position;
                // A full screen-width swipe turns 180 degrees.
                xAngle = xAngTemp + (secondpoint.x - firstpoint.x) * 180.0f / Screen.width;

                // yAngle is computed but not used in the rotation below.
                yAngle = yAngTemp - (secondpoint.y - firstpoint.y) * 90.0f / Screen.height;

                transform.rotation = Quaternion.Euler(0f, xAngle, 0.0f);
            }
        }
    }
}
