using System;
using BattleLib.Core;
using BattleLib.Protocol.RPC;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

/// <summary>
/// An entity shown on the map: it stands at the entity's coordinates, and a touch on it opens the
/// entity's preview. Leaving the map raises OnLeaveMap, then removes the marker.
/// </summary>
public class EntityMarker : MonoBehaviour
{
    private static AbstractMap map;

    public IEntity Entity { get; private set; }

    public EntityInformationResponse LinkedDetails { get; private set; }

    public DateTime OnlineTill { get; private set; }

    public event EventHandler OnLeaveMap;

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    public virtual void SetEntity(IEntity e, EntityInformationResponse details, DateTime OnlineTill)
    {
        this.Entity = e;
        this.LinkedDetails = details;
        this.OnlineTill = OnlineTill;

        if (map == null)
        {
            map = FindObjectOfType<AbstractMap>();
        }
        transform.MoveToGeocoordinate(new Vector2d(e.Latitudine, e.Longitude), map.CenterMercator, map.WorldRelativeScale);
    }

    public virtual void LeaveMap()
    {
        RaiseOnLeaveMap();
        Destroy(this.gameObject);
    }

    protected void RaiseOnLeaveMap()
    {
        if (OnLeaveMap != null)
        {
            OnLeaveMap(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A touch on the marker: the camera follows it and its preview opens, unless its shadow
    /// refuses the touch.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        var shadow = GetComponent<ShadowEntity>();
        if (shadow != null && !shadow.CheckTap())
        {
            return;
        }
        var followCamera = Camera.main.GetComponent<FollowCamera>();
        followCamera.Target = transform;
        followCamera.EntityPreviewMenu.OpenForEntity(this, false);
    }
}
