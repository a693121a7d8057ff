/*
 * Shakes the main camera sideways around the position it had at Start. Every UpdateMilliseconds
 * the target flips to Force units left or right of that position, and each frame the camera is
 * placed by interpolating toward the target. Disabling the component puts the camera back.
 */
using UnityEngine;

public class ShakeCamera : MonoBehaviour
{
    private Vector3 oldPosition;
    private float elasped;
    public float Force = 3f;
    public float UpdateMilliseconds= 250;

    private Vector3 DestinationTarget;
    private int state;

    // Use this for initialization
    void Start()
    {
        oldPosition = Camera.main.transform.position;
        DestinationTarget = oldPosition;
    }

    void OnDisable()
    {
        Camera.main.transform.position = oldPosition;
    }

    // Update is called once per frame
    void Update()
    {
        elasped += Time.deltaTime;

        float updateTime = UpdateMilliseconds / 1000f;
        if (elasped > updateTime)
        {
            elasped = 0;
            state++;
            // Odd counts push right and even counts push left; the first switch sets state to 1,
            // so the first push goes to the right.
            float dir = (state % 2 == 0) ? -1 : 1;

            DestinationTarget = oldPosition + new Vector3(dir * Force, 0, 0);
        }

        if (updateTime == 0)
        {
            Camera.main.transform.position = (DestinationTarget);
        }
        else
        {
            Camera.main.transform.position = Vector3.Lerp(oldPosition, DestinationTarget, updateTime - elasped);
        }
            
           
    }

}
