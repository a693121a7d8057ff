/*
 * Shows one gym trainer's name and picture and lets the player challenge them. Set stores the gym
 * type, gym id, trainer and level, and UpdateUI then fills the name and either loads a bundled
 * face sprite or starts SetImageCoroutine for an http address. TryEngage runs EngageCoroutine,
 * which sends an InviteToBattle request to the gym entity and either shows an alert with the
 * reason or starts the returned battle. InstanceCode goes into that request, and this class never
 * writes it. Picture loads share IsDownloading and _lastUrl, so overlapping loads wait for each
 * other and an address already shown is skipped.
 */
using UnityEngine.UI;

public class GymTrainerPreviewPanel : BasicController
{
    public Text UIName;
	public Image UIImage;

    public UnityEngine.Transform Buttons;
	
    /// <summary>
    /// Filled by Set; the gym's type and id are the entity type and entity id that the engage
    /// request is addressed to.
    /// </summary>
    protected string GymId;
    protected string GymType;

    /// <summary>
    /// The chosen trainer: its Id becomes the request Target, and its Name and ProfilePic feed
    /// UpdateUI, so it must be set before UpdateUI or TryEngage runs.
    /// </summary>
    public BattleLib.Protocol.Game.GymStateResponse.TrainersInGym Trainer;

    /// <summary>
    /// Sent as decimal text in the request's Code field, so 12345 becomes "12345".
    /// </summary>
    public long InstanceCode {
        get;
        internal set;
    }

    /// <summary>
    /// The last downloaded address and a download stopped by closing the panel are forgotten, so
    /// the trainer shown next always gets their picture set.
    /// </summary>
    protected override void ClearUI()
    {
        UIName.text = string.Empty;
		UIImage.color = new UnityEngine.Color(0, 0, 0, 0);
        _lastUrl = string.Empty;
        IsDownloading = false;
    }

    /// <summary>
    /// Each call starts a new request, and nothing here blocks a second tap while one is still
    /// running.
    /// </summary>
    public void TryEngage()
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(EngageCoroutine());
    }

    /// <summary>
    /// Left empty because this panel gets its data through Set.
    /// </summary>
    public override void SetDataForUI(string data)
    {
    }

    /// <summary>
    /// Sends the challenge and waits for the reply, then shows an alert for a failed reply or
    /// starts the battle for an accepted one.
    /// </summary>
    System.Collections.IEnumerator EngageCoroutine()
    {
        LoadingPanel.SetVisible(true);

        SetMessage("Attendere\nSto sfidando l'allenatore!");

        // Concatenating with an empty string turns InstanceCode into text, and RequestLevel is the
        // level passed to Set.
        var data = new BattleLib.Protocol.Game.GymStateRequest() {
            Request = BattleLib.Protocol.Game.GymStateRequest.RequestEnum.InviteToBattle,
            Target = this.Trainer.Id,
            Code = string.Empty + InstanceCode,
            Level = this.RequestLevel
        };

        var holder = new BattleClient.Remote.ServerResponseHolder<BattleLib.Protocol.Game.GymStateResponse>();
        yield return ServerScript.Server.EntityRPC<BattleLib.Protocol.Game.GymStateResponse>(GymType, GymId, data, holder);

        // The loading panel is hidden before any branch runs, so every alert below appears over
        // the preview rather than under the loading screen.
        LoadingPanel.SetVisible(false);
        var results = holder.Data;
        // A transport error, a missing body and an Unknow result all get the same generic
        // retry alert.
        if (holder.IsError() || results == null || results.Result == BattleLib.Protocol.Game.GymStateResponse.ResultEnum.Unknow)
        {
            PlayError();
            ShowAlert("Si è verificato un errore, riprova.", "Attenzione");
        }
        else if (results.Result != BattleLib.Protocol.Game.GymStateResponse.ResultEnum.OK) {
            PlayError();
            switch (results.Result) {
                case BattleLib.Protocol.Game.GymStateResponse.ResultEnum.NeedHeals:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, la tua squadra è esausta!", "Attenzione");
                    break;
                case BattleLib.Protocol.Game.GymStateResponse.ResultEnum.NeedWait:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, deve riprendersi! Torna tra un pò!", "Attenzione");
                break;
                case BattleLib.Protocol.Game.GymStateResponse.ResultEnum.MissingMinion:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, devi sconfiggere gli altri allenatori prima!", "Attenzione");
                break;
                case BattleLib.Protocol.Game.GymStateResponse.ResultEnum.AlreadyInBattle:
                    ShowAlert("Non puoi lottare mentre risulti già occupato in un altra battaglia!", "Attenzione");
                break;
                case BattleLib.Protocol.Game.GymStateResponse.ResultEnum.Unknow:
                    ShowAlert("Non puoi lottare in questo momento!", "Attenzione");
                break;
            }
        }
        else if (results.Result == BattleLib.Protocol.Game.GymStateResponse.ResultEnum.OK)
        {
            LoadingPanel.SetVisible(false);

            // An OK reply without a battle id means no battle field is free, so the coroutine
            // stops here without starting anything.
            if (string.IsNullOrEmpty(results.NewBattleId)) {
                ShowAlert("Non c'è un campo disponibile al momento!", "Attenzione");
                PlayError();
                yield break;
            }

            var battleId = results.NewBattleId;
            PlaySuccess();

            if (!string.IsNullOrEmpty(battleId))
            {
                // The battle is started before the menu is hidden.
                Globals.StartBattle(battleId);
                MenuToggler.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// The level given to Set, sent as the request's Level.
    /// </summary>
    private int RequestLevel { get; set; }
    /// <summary>
    /// Only stores the values and doesn't refresh the UI, so UpdateUI has to run afterwards to show
    /// the new trainer.
    /// </summary>
    public void Set(string GymType, string GymId, BattleLib.Protocol.Game.GymStateResponse.TrainersInGym selectedTrainer, int level)
    {
        this.GymType = GymType;
        this.GymId = GymId;
        this.Trainer = selectedTrainer;
        this.RequestLevel = level;
    }

    /// <summary>
    /// True only while a WWW download is in flight; other runs of SetImageCoroutine poll it every 3
    /// seconds until it clears.
    /// </summary>
    bool IsDownloading = false;
    /// <summary>
    /// Address of the last picture downloaded and shown, so a repeat request for it returns early;
    /// a failed download sets it to null so the retry isn't skipped.
    /// </summary>
    string _lastUrl = string.Empty;
    System.Collections.IEnumerator SetImageCoroutine(string URL)
    {
        // Waits frame by frame until Unity's cache system is ready before doing anything else.
        while (!UnityEngine.Caching.ready) { yield return null; }

        if (string.IsNullOrEmpty(URL)) { yield break; }

        while (IsDownloading) { yield return new UnityEngine.WaitForSeconds(3f); }

        if (URL == _lastUrl) { yield break; }

        // A sprite found in LocalCache is shown at once without downloading, and _lastUrl is left
        // unchanged in that case.
        var cached = LocalCache.GetSpriteFromCache(URL);
        if (cached != null)
        {
            UIImage.sprite = cached;
			UIImage.color = new UnityEngine.Color(1, 1, 1, 1);
            yield break;
        }

        IsDownloading = true;
        // Only spaces are encoded, so "a b.png" becomes "a%20b.png" and all other characters pass
        // through unchanged.
        var www = new UnityEngine.WWW(URL.Replace(" ", "%20"));
        yield return www;
        // Cleared before the result is checked, so waiting runs can continue even when this
        // download failed.
        IsDownloading = false;

        if (!string.IsNullOrEmpty(www.error))
        {
            UnityEngine.Debug.LogError("SetImage " + www.error);
            _lastUrl = null;
            // After 3 seconds a fresh run is started by name with the same address; this run still
            // goes on to dispose the request and make the image opaque.
            yield return new UnityEngine.WaitForSeconds(3f);
            StartCoroutine("SetImageCoroutine", URL);
        }
        else
        {
            UnityEngine.Debug.Log("SetImage " + URL);
            // The sprite covers the whole texture, with its pivot at the bottom-left corner (0,
            // 0).
            UIImage.sprite = UnityEngine.Sprite.Create(www.texture, new UnityEngine.Rect(0, 0, www.texture.width, www.texture.height), new UnityEngine.Vector2(0, 0));
            _lastUrl = URL;
            // The raw bytes are stored under the address, so the next request for it is served by
            // the cache check above.
            LocalCache.Set(URL, www.bytes);
        }
        www.Dispose();

        // Opaque white reveals the sprite with its own colours, where ClearUI had made the image
        // fully transparent.
        UIImage.color = UnityEngine.Color.white;
    }

    /// <summary>
    /// Nothing is fetched here; all the data comes from Set.
    /// </summary>
    protected override System.Collections.IEnumerator UpdateData()
    {
        yield break;
    }
    protected override System.Collections.IEnumerator UpdateUI()
    {
        UIName.text = Trainer.Name;

        // Any value starting with "http", https included, is downloaded; anything else is a
        // resource name, so "trainer1" loads "Faces/trainer1".
        if (Trainer.ProfilePic.StartsWith("http"))
        {
            StartCoroutine(SetImageCoroutine(Trainer.ProfilePic));
        }
        else
        {
            UIImage.sprite = GameResources.Load<UnityEngine.Sprite>("Faces/" + Trainer.ProfilePic);
            UIImage.color = UnityEngine.Color.white;
        }


        // The buttons are shown right after the picture is requested, without waiting for a
        // download to finish.
        Buttons.gameObject.SetActive(true);
        yield break;
    }
}
