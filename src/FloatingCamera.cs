/*
 * Eases an orthographic camera each frame toward one of two goals: its starting position and
 * default size, or a point above a chosen target at a tighter size. ZoomTo and ToggleTarget set or
 * clear the target. SetDefaultZoom and ResetDefaultZoom change the size used when no target is
 * set.
 */
using UnityEngine;

public class FloatingCamera : MonoBehaviour
{
    public float Speed = 20f;
    private float targetZoom = 180f;
    private Camera cameraComponent;
    private float defaultZoom;
    /// <summary>
    /// Size captured at Start so ResetDefaultZoom can undo SetDefaultZoom.
    /// </summary>
    private float baseZoom;
    private Vector3 defaultPosition;
    private Transform target;
    
    // Start is called before the first frame update
    void Start()
    {
        cameraComponent = GetComponent<Camera>();
        defaultZoom = cameraComponent.orthographicSize;
        baseZoom = defaultZoom;
        defaultPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 resultPosition = this.defaultPosition;
        float resultZoom = this.defaultZoom;
            
        if (target == null)
        {
            resultPosition = this.defaultPosition;
            resultZoom = this.defaultZoom;
        }
        else
        {
            // Ten units above the target; the camera keeps its own z below.
            resultPosition = target.transform.position + new Vector3(0, 10, 0);
            resultZoom = this.targetZoom;
        }
        // Set the position of the camera
        cameraComponent.transform.position = Vector3.Lerp(
            cameraComponent.transform.position,
            new Vector3(resultPosition.x, resultPosition.y, cameraComponent.transform.position.z),
            Time.deltaTime * Speed);
        // With deltaTime times Speed as the factor, each frame covers a fraction of the remaining
        // gap: at Speed 20 and 60 fps that is about a third. Lerp clamps factors above 1, so slow
        // frames snap straight to the goal.
        cameraComponent.orthographicSize = Mathf.Lerp(cameraComponent.orthographicSize, resultZoom, Time.deltaTime * Speed);
    }

    public void ZoomTo(Transform t)
    {
        this.target = t;
        this.targetZoom = 150;
    }

    public void SetDefaultZoom(float value = 100f)
    {
        this.defaultZoom = value;
    }
    
    public void ResetDefaultZoom()
    {
        this.defaultZoom = this.baseZoom;
    }

    public void ToggleTarget(Transform t)
    {
        if (this.target == null)
        {
            this.target = t;
            this.targetZoom = 150;
        }
        else
        {
            this.target = null;
        }
    }
}
