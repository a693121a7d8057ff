using System.Collections;
using System.IO;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one badge: its picture, name and level, the gym and its boss, where and when it was won.
/// </summary>
public class BadgePreviewController : BasicController
{
    public Image UIImage;
    public Text UIName;
    public Text UIDescription;

    private Badge Badge;

    public void Set(Badge badge)
    {
        Badge = badge;
    }

    public override void SetDataForUI(string data)
    {
    }

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescription.text = string.Empty;
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        // The picture is looked up by its bare file name, as on the badge buttons.
        UIImage.sprite = GameResources.Load<Sprite>("Sprites/Icons/Items/Badges/" + Path.GetFileNameWithoutExtension(Badge.PictureUrl));
        UIName.text = Badge.Name;
        UIDescription.text = "Livello " + Badge.Level
            + "\nPalestra " + Badge.GymName + " di " + Badge.GymBoss
            + "\n" + Badge.Province + ", " + Badge.Region + ", " + Badge.Country
            + "\nOttenuta il " + Badge.AcquiredTime.ToString("dd/MM/yyyy");
        LoadingPanel.SetVisible(false);
        yield break;
    }
}
