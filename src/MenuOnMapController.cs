/*
 * Lists markers already in the scene rather than asking the server. UpdateData gathers every
 * EntityMarker whose entity is a StubEntity of the base type given to OpenFor, and UpdateUI makes
 * one tappable row for each. OpenFor is the entry point, since it stores the type and callback
 * before opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the markers of one entity type now on the map. Choosing a row hands its marker back.
/// </summary>
public class MenuOnMapController : BasicController
{
    public Transform Container;
    public Transform ListItemPrefab;

    private string EntityType;
    private Action<EntityMarker> OnPicked;
    private List<EntityMarker> Markers;

    public void OpenFor(string entityType, Action<EntityMarker> onPicked)
    {
        EntityType = entityType;
        OnPicked = onPicked;
        Open();
    }

    /// <summary>
    /// The callback is cleared before it runs, so a second tap cannot fire it again.
    /// </summary>
    private void Pick(EntityMarker marker)
    {
        var callback = OnPicked;
        OnPicked = null;
        MenuToggler.SetVisible(false);
        if (callback != null)
        {
            callback(marker);
        }
    }

    /// <summary>
    /// The data is ignored; the list comes from the scene alone.
    /// </summary>
    public override void SetDataForUI(string data)
    {
    }

    protected override void ClearUI()
    {
        while (Container.childCount > 0)
        {
            Transform row = Container.GetChild(0);
            row.SetParent(null);
            Destroy(row.gameObject);
        }
    }

    protected override IEnumerator UpdateData()
    {
        // Base types are compared exactly, case included, and markers whose entity is not a
        // StubEntity never appear. FindObjectsOfType skips inactive objects.
        Markers = FindObjectsOfType<EntityMarker>()
            .Where(m => m.Entity is StubEntity && (m.Entity as StubEntity).BaseType == EntityType)
            .ToList();
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        foreach (EntityMarker marker in Markers)
        {
            Transform row = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            // A marker with no linked details gets an empty description.
            string description = marker.LinkedDetails != null ? marker.LinkedDetails.Description : string.Empty;
            row.GetComponent<UIOnMapRow>().SetRaw("Overworld/" + marker.Entity.OverworldSprite, marker.Entity.Name, description, false);
            // In C# 5 and later each foreach pass has its own marker variable, so every row picks
            // its own marker.
            row.GetComponent<Button>().onClick.AddListener(() => Pick(marker));
        }
        LoadingPanel.SetVisible(false);
        yield break;
    }
}
