/*
 * Shows how many group invites are still pending. `Set` replaces the list and refreshes at once,
 * and `Update` re-checks about once a second. Each refresh drops invites that have no expiry time
 * or have expired. It shows the remaining count, or hides the badge's whole object when none are
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UINotifiesBadge : MonoBehaviour
{
    public Text UIText;
    private List<InviteGroup> inviteGroups;
    private float elapsed;

    private void Start()
    {
    }

    private void Update()
    {
        this.elapsed += Time.deltaTime;
        // `elapsed` is reset to zero rather than reduced by one second, so checks are at least one
        // second apart.
        if (this.elapsed >= 1f)
        {
            this.elapsed = 0f;
            if (this.inviteGroups != null)
            {
                this.UpdateNext();
            }
        }
    }

    internal void Set(IEnumerable<InviteGroup> inviteGroups)
    {
        this.inviteGroups = inviteGroups.ToList<InviteGroup>();
        this.UpdateNext();
    }

    private void UpdateNext()
    {
        // An invite counts only while `ExpireTime` is set and the current UTC time has not passed
        // it.
        this.inviteGroups = this.inviteGroups.Where((InviteGroup x) => x.ExpireTime != null && DateTime.UtcNow <= x.ExpireTime).ToList<InviteGroup>();
        if (this.inviteGroups.Count > 0)
        {
            this.UIText.text = this.inviteGroups.Count + string.Empty;
            base.gameObject.SetActive(true);
        }
        else
        {
            // Unity does not call `Update` on an inactive object, so a hidden badge stays hidden
            // until `Set` is called again.
            base.gameObject.SetActive(false);
        }
    }
}
