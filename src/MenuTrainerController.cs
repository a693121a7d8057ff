/*
 * Drives a tabbed trainer profile menu for either the signed-in player or another trainer.
 * SetTrainerToShow picks the id and drops cached data, and UpdateData then either wraps a cached
 * Trainer or fetches the profile into LastServerResponse. UpdateUI rebuilds every section from
 * that holder: name, classes, levels, experience bar, badges, squad, element mastery, class slots,
 * group and costumes. Edits to one's own profile (name, picture, classes, costume) go through
 * TryUpdateProfile, which passes the same holder to the server call and redraws from it. ClearUI
 * must run before each redraw because UpdateUI only appends children to its containers.
 */
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.UserIdentity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class MenuTrainerController : BasicController
{
    /// <summary>
    /// Panels switched by SetActiveTab, which leaves only the panel at the matching index active.
    /// </summary>
    public Transform[] Tabs;
    public MenuClassSelectorController MenuClassSelectorController;
    /// <summary>
    /// Shown only when the displayed profile id equals the signed-in identity id; ClearUI hides
    /// them all first.
    /// </summary>
    public Transform[] TransformToEnableIfItsMe;

    [Header("Badge")]
    public Transform BadgePrefab;
    public Transform UIBadgesContainer;

    /// <summary>
    /// Shared by UpdateData, SetDataForUI, TryUpdateProfile and UpdateUI; SetTrainerToShow sets it
    /// to null, and SetDataForUI writes into it, so it must already hold an instance by then.
    /// </summary>
    private ServerResponseHolder<TrainerProfileResponse> LastServerResponse;

    [Header("Profile")]
    public UIRemoteImage UIProfilePic;
    public Text UIName;
    public Text UILevel;
    public Text UIControlLevel;
    public BadgePreviewController BadgeView;
    public BarController ExpBar;

    [Header("Squad Element")]
    public Transform UISquadContainer;
    public Transform UISquadPrefab;

    [Header("Mastery Element")]
    public Transform UIElementsMasteryContainer;
    public Transform UIMasteryBarPrefab;

    [Header("Class")]
    public Text UIClassName;
    public Transform UIBonusContainer;
    public Transform UIBonusPrefab;
    public TrainerClassBox[] UIClassBox;

    [Header("Costumes")]
    public Transform UICostumesContainer;
    public Transform UICostumePrefab;
    public Image UIOverworld;

    [Header("Group")]
    public Image UIGroupImage;


    [Header("Others")]
    public InputField UIChangeNameField;

    // Buttons
    public void SetActiveTab(int index)
    {
        SystemAudio.Instance.PlayCursor();
        // Example: index 1 with three tabs activates only Tabs[1]; an index outside 0 to Length-1
        // leaves every tab hidden.
        for (int i = 0; i < Tabs.Length; i++)
        {
            Tabs[i].gameObject.SetActive(index == i);
        }

    }

    public void SetTrainerToShow(string TrainerId)
    {
        // The literal "me" becomes the signed-in identity id, so the later owner checks compare
        // equal ids.
        if (TrainerId == "me")
            this.TrainerId = ServerScript.Identity.Id;
        else
            this.TrainerId = TrainerId;
        // Clearing both caches makes the next UpdateData fetch from the server instead of reusing
        // the previous trainer's data.
        this.Trainer = null;
        this.LastServerResponse = null;
    }
    private string TrainerId
    {
        get;
        set;
    }
    /// <summary>
    /// When non-null, UpdateData wraps this profile instead of calling the server.
    /// </summary>
    private TrainerProfileResponse Trainer
    {
        get;
        set;
    }
    public override void SetDataForUI(string data)
    {
        ClearUI();
        // Replaces only Data on the existing holder and leaves its Error as it was.
        LastServerResponse.Data = JsonConvert.DeserializeObject<TrainerProfileResponse>(data);
        StartCoroutine(UpdateUI());

    }
    internal override void OnDisable()
    {
        base.OnDisable();
        // A stop by name affects only a coroutine started under the name UpdateImage on this
        // behaviour.
        StopCoroutine("UpdateImage");
    }
    public override void Open()
    {
        base.Open();

        // Each opening resets the view to the first tab, which also plays the cursor sound.
        SetActiveTab(0);
    }
    protected override IEnumerator UpdateData()
    {
        
        // A cached profile is wrapped with a null error, so UpdateUI treats it as a success
        // without any request.
        if(this.Trainer != null)
        {
            LastServerResponse = new ServerResponseHolder<TrainerProfileResponse>()
            {
                Data = this.Trainer,
                Error = null
            };
            
            yield break;
        }

        // UpdateUI hides this panel again only at the end of a successful redraw.
        LoadingPanel.SetVisible(true);

        var response = new ServerResponseHolder<TrainerProfileResponse>();

        // The call fills the local holder, and LastServerResponse is replaced only after it
        // completes.
        yield return ServerScript.Server.GetTrainerProfileComplete(this.TrainerId, response);

        LastServerResponse = response;
    }

    public void ChangeName()
    {
        string oldName = UIChangeNameField.text;
        if (oldName.Trim().Length == 0) return;
        string newName = string.Empty;

        // Keeps only letters, digits and plain spaces; for example " Ash_99! " becomes " Ash99 ",
        // which is trimmed to "Ash99" before sending.
        foreach (var c in oldName)
        {
            if (char.IsLetterOrDigit(c) || c == ' ')
                newName += c;

        }
        // Input made only of symbols, such as "!!!", passes the first check but stops here.
        if (newName.Trim().Length == 0) return;

        StartCoroutine(TryUpdateProfile(new TrainerProfileEditRequest() { Name = newName.Trim() }));
    }
    public void PickFromGallery()
    {
        NativeGallery.GetImageFromGallery((selection) =>
        {
            // An empty or null path ends the callback without any request.
            if (string.IsNullOrEmpty(selection))
                return;

            byte[] fileData = System.IO.File.ReadAllBytes(selection);
            // The texture only tests decoding: if LoadImage accepts the bytes, the raw file bytes
            // are sent as Base64, not the texture, which is destroyed either way.
            Texture2D tex = new Texture2D(4, 4);
            if (tex.LoadImage(fileData))
            {
                StartCoroutine(TryUpdateProfile(new TrainerProfileEditRequest() { ProfilePicture = Convert.ToBase64String(fileData) }));

            }
            Destroy(tex);
        }, "Foto del profilo", "image/*");
    }
    public void OpenChangeClass(int index)
    {
        // Class changes are allowed only on one's own loaded profile; for another trainer the
        // method returns silently.
        if (LastServerResponse.Data == null || LastServerResponse.Data.Id != ServerScript.Identity.Id)
            return;

        // Slot 0 always passes; other slots must be below AvaibleClassesSlots, so with 2 slots
        // index 2 plays the buzzer.
        if (index != 0 && index >= LastServerResponse.Data.AvaibleClassesSlots)
        {
            SystemAudio.Instance.PlayBuzzer();
            return;
        }

        // One entry per unlocked slot, filled with the current internal names; slots without a
        // class stay null, so 3 slots with one class give [name, null, null].
        string[] classes = new string[LastServerResponse.Data.AvaibleClassesSlots];
        for (int i = 0; i < LastServerResponse.Data.Classes.Count; i++)
            classes[i] = LastServerResponse.Data.Classes[i].InternalName;
        SystemAudio.Instance.PlayCursor();

        // The last argument is true when more than one slot holds a class name, and it is computed
        // before any selection is made.
        MenuClassSelectorController.OpenForSelection((TrainerClassDefinition c) =>
        {
            // A null selection clears the chosen slot to an empty string.
            classes[index] = c == null ? string.Empty : c.InternalName;

            int valuesNotSet = 0;
            for (int z = 0; z < classes.Length; z++)
            {
                if (classes[z] == string.Empty)
                    valuesNotSet += 1;
            }

            // Nothing is sent when every slot holds an empty string, for example when both of two
            // slots have been cleared.
            if (valuesNotSet == classes.Length)
                return;

            // ToArray gives the request its own array, separate from the slot array the callback
            // keeps.
            StartCoroutine(TryUpdateProfile(new TrainerProfileEditRequest() { TrainerClass = classes.ToArray() }));
        }, LastServerResponse.Data.AvaiblesClass, (classes.Where((x) => !string.IsNullOrEmpty(x))).Count() > 1);

    }
    private IEnumerator TryUpdateProfile(TrainerProfileEditRequest Request)
    {
        SetMessage("Attendere\nSto aggiornando il profilo\n\nCi vorrà solo un momento!");
        LoadingPanel.SetVisible(true);
        // The same holder receives the reply; on failure the menu is hidden, and on success
        // UpdateUI redraws from whatever the call left in it.
        yield return ServerScript.Server.UpdateTrainerProfileComplete(Request, LastServerResponse);
        if (LastServerResponse.IsError())
        {
            PlayError();
            MenuToggler.Hide();
        }

        else
        {
            PlaySuccess();
            // ClearUI comes first because UpdateUI appends badges, squad entries, mastery bars and
            // costumes without removing earlier ones.
            ClearUI();
            yield return UpdateUI();
        }
    }
    protected override IEnumerator UpdateUI()
    {
        // With no response or an error, the message shows for four seconds and then the menu
        // closes; this path leaves the loading panel as it is.
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        var TrainerProfile = LastServerResponse.Data;
        UIName.text = TrainerProfile.Name;
        UIClassName.text = string.Join("/", TrainerProfile.Classes.Select((TrainerClassDefinition c) => c.Name));
        UILevel.text = "Lv. Allenatore " + TrainerProfile.Level;
        UIControlLevel.text = "Lv. Controllo " + TrainerProfile.ControlLevel;
        UIProfilePic.SetImage(TrainerProfile.ProfilePic);
        UIOverworld.sprite = GameResources.Load<Sprite>("Overworld/" + Helper.GetFullPathWithoutExtension(TrainerProfile.OverworldSprite) + ".png");
        UIOverworld.color = Color.white;

        var nextLevelExp = TrainerProfile.TotalExpToNextLevel;
        var actualLevelExp = TrainerProfile.TotalExpToActualLevel;
        var trainerExp = TrainerProfile.TotalExp;
        var slice = nextLevelExp - actualLevelExp;
        // The bar shows progress within the current level: if the level starts at 1000 total, the
        // next at 1500, and the trainer has 1200, the value is 200 out of a slice of 500.
        ExpBar.SetValue(trainerExp - actualLevelExp, slice);

        // Badge
        foreach (var badge in TrainerProfile.Badges.OrderBy((Badge x) => x.Name))
        {
            // Badges are listed by name; each button's listener captures its own badge, so it
            // opens the preview for that badge.
            var BadgeObject = Instantiate(BadgePrefab, UIBadgesContainer);
            BadgeObject.GetComponent<UIBadgeButton>().Set(badge);
            BadgeObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                PlayCursor();
                BadgeView.Set(badge);
                BadgeView.Open();
            });
        }
        // Squad
       
        foreach (var Monster in TrainerProfile.Squad)
        {
            var SquadObject = Instantiate(UISquadPrefab, UISquadContainer);
            SquadObject.GetComponent<UISquadElement>().SetElement(Monster);
            // Squad entries are display-only, so their buttons are disabled.
            SquadObject.GetComponent<Button>().interactable = false;
        }
        // Mastery
        foreach (var element in Element.Instances)
        {
            // The element with Id 0 gets no bar; every other element gets one built from the whole
            // Mastery object.
            if (element.Id == 0) continue;

            var Mastery = TrainerProfile.Mastery;
            var MasteryObject = Instantiate(UIMasteryBarPrefab, UIElementsMasteryContainer);


            MasteryObject.GetComponent<UIMasteryBar>().Set(Mastery, element);

        }
        // Class
        ClearBonusContainer();

        // Bonuses are cleared before the slots are refilled, because SetClassContainer appends
        // each class's bonus lines. Slots past Classes.Count get a null class, and slots at or
        // past AvaibleClassesSlots are locked. Example: 4 boxes, 2 slots and 1 class give box 0
        // the class, box 1 empty but open, and boxes 2 and 3 locked.
        for (var i = 0; i < UIClassBox.Length; i++)
        {

            SetClassContainer(i,
                TrainerProfile.Classes.Count > i ? TrainerProfile.Classes[i] : null,
                TrainerProfile.Sex,
                i >= TrainerProfile.AvaibleClassesSlots, TrainerProfile.Id == ServerScript.Identity.Id
                );
        }

        // The group emblem is loaded from Teams/ by GroupId; with no group the image is hidden.
        if (!String.IsNullOrEmpty(TrainerProfile.GroupId))
        {
            UIGroupImage.sprite = GameResources.Load<Sprite>("Teams/" + TrainerProfile.GroupId + ".png");
            UIGroupImage.gameObject.SetActive(true);
        }
        else
        {
            UIGroupImage.gameObject.SetActive(false);
        }
        foreach (var transform in TransformToEnableIfItsMe)
        {
            transform.gameObject.SetActive(ServerScript.Identity.Id == TrainerProfile.Id);
        }
        // Costume choices are built only on one's own profile; each button sends its sprite as a
        // Trainers/ path ending in .png.
        if (ServerScript.Identity.Id == TrainerProfile.Id)
        {
            foreach (var sprite in TrainerProfile.AvaiblesSprite)
            {
                var spriteObj = Instantiate(UICostumePrefab, UICostumesContainer);
                spriteObj.GetComponent<UICostume>().SetElement(sprite);
                spriteObj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    PlayCursor();
                    StartCoroutine(TryUpdateProfile(new TrainerProfileEditRequest() { OverworldSprite = "Trainers/" + sprite + ".png" }));
                }
                );
            }

        }





        // The success path has no yields, so the whole rebuild runs in one step before the panel
        // is hidden.
        LoadingPanel.SetVisible(false);

    }


    protected override void ClearUI()
    {
        // Shows the loading panel and blanks every section, so nothing from the previous trainer
        // stays visible during a reload.
        LoadingPanel.SetVisible(true);
        UIProfilePic.Clear();
        UIName.text = string.Empty;
        UILevel.text = string.Empty;
        UIControlLevel.text = string.Empty;
        UIClassName.text = string.Empty;
        // A fully transparent colour hides the overworld sprite until UpdateUI sets it back to
        // white.
        UIOverworld.color = new Color(0, 0, 0, 0);

        foreach (var transform in TransformToEnableIfItsMe)
        {
            transform.gameObject.SetActive(false);
        }

        // Destroy takes effect only at frame end, so each child is also detached; without that,
        // childCount would never drop and the loop would not end.
        while (UIBadgesContainer.childCount > 0)
        {
            var child = UIBadgesContainer.GetChild(0);
            Destroy(child.gameObject);
            child.SetParent(null);
        }

        while (UISquadContainer.childCount > 0)
        {
            var child = UISquadContainer.GetChild(0);
            Destroy(child.gameObject);
            child.SetParent(null);
        }

        while (UIElementsMasteryContainer.childCount > 0)
        {
            var child = UIElementsMasteryContainer.GetChild(0);
            Destroy(child.gameObject);
            child.SetParent(null);
        }

        // Removes every child from index 3 onward, which are the appended bonus lines.
        while (UIBonusContainer.childCount > 3)
        {
            var child = UIBonusContainer.GetChild(3);
            Destroy(child.gameObject);
            child.SetParent(null);
        }
        while (UICostumesContainer.childCount > 0)
        {
            var child = UICostumesContainer.GetChild(0);
            Destroy(child.gameObject);
            child.SetParent(null);
        }

    }
    /// <summary>
    /// This keeps the same three leading children as ClearUI.
    /// </summary>
    private void ClearBonusContainer()
    {
        while (UIBonusContainer.childCount > 3)
        {
            var child = UIBonusContainer.GetChild(3);
            Destroy(child.gameObject);
            child.SetParent(null);
        }
    }
    /// <summary>
    /// A null class, meaning an empty slot, adds no lines; otherwise one Text line is added per
    /// bonus description.
    /// </summary>
    private void PushClassBonus(TrainerClassDefinition definition)
    {
        if (definition == null)
            return;

        foreach (var bonus in definition.Bonus)
        {
            var bonusobj = Instantiate(UIBonusPrefab, UIBonusContainer);
            bonusobj.GetComponent<Text>().text = bonus.Description;
        }
    }
    /// <summary>
    /// The index must lie within UIClassBox; the box draws the slot, and its bonuses are appended
    /// as new last children of the bonus container.
    /// </summary>
    public void SetClassContainer(int index, TrainerClassDefinition definition, char sex, bool IsSlotLocked, bool IsMe)
    {
        UIClassBox[index].Set(definition, sex, IsSlotLocked, IsMe);

        PushClassBonus(definition);
    }
}
