/*
 * Lets the player move a free map cursor that the follow camera tracks and that drives the
 * transform-based location provider. OnEnable places the cursor at the Player object, or at the
 * identity's coordinates if there is none, doubles the camera distance and applies TargetOffset;
 * OnDisable undoes both. Update moves the cursor from editor input and copies its position to the
 * provider every frame.
 */
using Mapbox.Unity.Location;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

public class PositionPicker : MonoBehaviour
{
    public FollowCamera FollowCamera;
    [SerializeField]
    private AbstractMap _map;
    public Vector3 TargetOffset;
    private Vector3 lastOffset;

    public float MoveSpeed = 25f;
    private void SyncTransform()
    {
        (LocationProviderFactory.Instance.TransformLocationProvider as TransformLocationProvider).transform.position = transform.position;
    }
    private void OnEnable()
    {
        var player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
            transform.MoveToGeocoordinate(new Vector2d(ServerScript.Identity.Latitudine, ServerScript.Identity.Longitude), _map.CenterMercator, _map.WorldRelativeScale);
        else
            transform.position = player.transform.position;
        FollowCamera.Target = transform;
        FollowCamera.Distance *= 2;
        // The previous offset is saved only when it differs, so enabling twice without a disable
        // does not overwrite it with TargetOffset.
        if (FollowCamera.Offset != TargetOffset)
            lastOffset = FollowCamera.Offset;
        FollowCamera.Offset = TargetOffset;
        FollowCamera.transform.rotation = Quaternion.identity;
    }
    private void OnDisable()
    {
        FollowCamera.Target = null;
        // Halving restores the original distance only if nothing else changed it while the picker
        // was enabled.
        FollowCamera.Distance /= 2;
        FollowCamera.Offset = lastOffset;
    }
    void Update()
    {
        if (Application.isEditor)
            InputFromEditor();
        else
            InputFromMobile();
        SyncTransform();


    }

    private void InputFromEditor()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            //Testing purposes
            transform.MoveToGeocoordinate(new Vector2d(41.0467748, 15.1905192), _map.CenterMercator, _map.WorldRelativeScale);
        }

        var hAxis = Input.GetAxis("Horizontal");
        var vAxis = Input.GetAxis("Vertical");
        // Each axis gives -1 to 1, so full input moves MoveSpeed units per second, 25 by default.
        transform.position += new Vector3(hAxis, 0, vAxis) * MoveSpeed * Time.deltaTime;
    }
    private void InputFromMobile()
    {

    }
}
