using System;
using UnityEngine;

/// <summary>
/// One battle animation: the effect prefabs played on the source and on the destinations, in
/// which order, and when the fighters take their new state.
/// </summary>
[Serializable]
public class AnimDescriptor
{
    public string Name;
    public OrderEnum Order;
    public UpdateMomentEnum UpdateOrder;
    public GameObject Source;
    public GameObject Destination;
    public bool ZoomSource;
    public bool ZoomDestination;
    public bool WaitSource;
    public bool WaitDestination;

    public enum OrderEnum
    {
        SourceDestination,
        DestinationSource,
        Both
    }

    public enum UpdateMomentEnum
    {
        BeforeAnim,
        AfterSource,
        BeforeDestination,
        AfterAnim
    }
}
