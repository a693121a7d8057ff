/*
 * Shows one dungeon trainer and lets the player challenge them. Set must be called first with the
 * RPC handler, the dungeon type and id, the chosen trainer and the dungeon instance code; UpdateUI
 * then draws the trainer from those fields, and UpdateData fetches nothing. TryEngage sends an
 * invite-to-battle request through the handler. An OK reply carrying a battle id starts the battle
 * and hides the menu, and other replies become an error sound and an alert. Profile pictures given
 * as http addresses come from the local cache or a download, and all others are loaded from game
 * resources.
 */
using BattleClient.Remote;
using BattleLib.Protocol.Game;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game Script
/// 
/// DungeonTrainerPreviewPanel Script, used for displaying the detail in the preview panel
/// when you tap on a trainer of a dungeon
/// </summary>
public class DungeonTrainerPreviewPanel : BasicController, IEntityRPCController
{
    public Text UIName;

    public Text UILevel;

    public Image UIImage;

    public Transform Buttons;

    protected string DungeonId;
    public string DungeonType;
    public DungeonStateResponse.TrainersInDungeon Trainer;
    public string InstanceCode { get; private set; }

    private bool IsDownloading;
    private string _lastUrl = string.Empty;

    /// <summary>
    /// Never null: the setter replaces a null value with a fresh handler.
    /// </summary>
    EntityRPCHandler rpcHandler = new EntityRPCHandler();
    public EntityRPCHandler RPCHandler
    {
        get
        {
            return rpcHandler;
        }
        set
        {
            if (value == null)
                rpcHandler = new EntityRPCHandler();

            else
                rpcHandler = value;
        }
    }

    /// <summary>
    /// The picture is made fully transparent until a sprite is set. The last downloaded address
    /// and a download stopped by closing the panel are forgotten, so the trainer shown next always
    /// gets their picture set.
    /// </summary>
    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIName.color = GetColorFromHex("#FFF");
        UILevel.text = string.Empty;
        UIImage.color = new Color(0, 0, 0, 0);
        _lastUrl = string.Empty;
        IsDownloading = false;
    }

    public void TryEngage()
    {
        SystemAudio.Instance.PlayCursor();

        StartCoroutine(EngageCoroutine());
    }

    public override void SetDataForUI(string data)
    {
    }

    IEnumerator EngageCoroutine()
    {
        // The loading panel is shown only for the duration of the request.
        LoadingPanel.SetVisible(true);
        SetMessage("Attendere\nSto ingaggiando!");

        var data = new DungeonStateRequest()
        {
            Request = DungeonStateRequest.RequestEnum.InviteToBattle,
            Target = Trainer.Id,
            Code = InstanceCode
        };

        var holder = new ServerResponseHolder<DungeonStateResponse>();


        // The reply is written into holder and can only be read after this yield returns.
        yield return RPCHandler.EntityRPC(DungeonType, DungeonId, data, holder);

        LoadingPanel.SetVisible(false);

        var results = holder.Data;
        // A missing reply or an Unknow result counts as a generic error.
        if (holder.IsError() || results == null || results.Result == DungeonStateResponse.ResultEnum.Unknow)
        {
            PlayError();
            ShowAlert("Si è verificato un errore, riprova.", "Attenzione");
            yield break;
        }

        // Any non-OK result plays the buzzer, shows the alert that matches the reason, and then
        // stops.
        if (results.Result != DungeonStateResponse.ResultEnum.OK)
        {
            PlayError();

            switch (results.Result)
            {
                case DungeonStateResponse.ResultEnum.NeedHeals:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, la tua squadra è esausta!", "Attenzione");

                    break;
                case DungeonStateResponse.ResultEnum.NeedWait:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, deve riprendersi! Torna tra un pò!", "Attenzione");
                    break;
                case DungeonStateResponse.ResultEnum.MissingMinion:
                    ShowAlert("Non puoi lottare con questo allenatore in questo momento, devi sconfiggere gli altri allenatori prima!", "Attenzione");
                    break;
                case DungeonStateResponse.ResultEnum.AlreadyInBattle:
                    ShowAlert("Non puoi lottare mentre risulti già occupato in un altra battaglia!", "Attenzione");
                    break;
                case DungeonStateResponse.ResultEnum.Unknow:
                    ShowAlert("Non puoi lottare in questo momento!", "Attenzione");
                    break;
            }
            yield break;
        }

        if (results.Result == DungeonStateResponse.ResultEnum.OK)
        {
            LoadingPanel.SetVisible(false);

            // An OK reply without a battle id is treated as a failure.
            if (string.IsNullOrEmpty(results.NewBattleId))
            {
                PlayError();
                ShowAlert("Non riesco ad ingaggiare battaglia al momento!", "Attenzione");
                yield break;
            }

            var BattleId = results.NewBattleId;

            PlaySuccess();

            if (!string.IsNullOrEmpty(BattleId))
            {
                // The battle is started first, and only then is the menu hidden.
                Globals.StartBattle(BattleId);

                MenuToggler.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Only stores values, which UpdateUI and EngageCoroutine read later, so it must run before the
    /// panel's refresh reaches UpdateUI.
    /// </summary>
    public void Set(EntityRPCHandler handler, string dngType, string dngId, DungeonStateResponse.TrainersInDungeon selectedTrainer, string InstanceCode)
    {
        this.RPCHandler = handler;

        this.DungeonId = dngId;
        this.DungeonType = dngType;
        this.Trainer = selectedTrainer;
        this.InstanceCode = InstanceCode;
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    private IEnumerator SetImageCoroutine(string URL)
    {


        // Waits until Unity's cache system is ready before the local cache is used.
        while (!Caching.ready)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(URL)) yield break;

        // Only one download runs at a time per panel; a second request polls every 3 seconds until
        // the first one finishes.
        while (IsDownloading)
        {
            yield return new WaitForSeconds(3);
        }

        // If the same address is already shown, there is nothing more to do.
        if (URL == _lastUrl) yield break;


        Sprite Cached = LocalCache.GetSpriteFromCache(URL);

        if (Cached != null)
        {
            UIImage.sprite = Cached;
            UIImage.color = new Color(1, 1, 1, 1);

            yield break;
        }


        IsDownloading = true;
        // Spaces are escaped as %20 before the address is requested.
        WWW www = new WWW(URL.Replace(" ", "%20"));

        // Wait for download to complete
        yield return www;
        IsDownloading = false;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("SetImage " + www.error);

            // Forgetting the last address lets the retry below get past the same-address check.
            _lastUrl = null;

            yield return new WaitForSeconds(3);
            // Retries the same address in a new coroutine after 3 seconds; this one then carries
            // on to the end.
            StartCoroutine(SetImageCoroutine(URL));
        }
        else
        {
            Debug.Log("SetImage " + URL);
            // The sprite uses the whole texture with its pivot at the bottom-left corner; the raw
            // bytes are then cached under the address, so a later request is served by
            // GetSpriteFromCache.
            UIImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));

            LocalCache.Set(URL, www.bytes);

            _lastUrl = URL;
        }

        www.Dispose();

        // Makes the picture visible, since ClearUI leaves it fully transparent.
        UIImage.color = Color.white;
    }

    protected override IEnumerator UpdateUI()
    {
        UIName.text = Trainer.Name;
        UIName.color = GetColorFromHex(Trainer.ColorHex);
        UILevel.text = Trainer.Description;


        // An address starting with http is fetched; any other value is treated as a resource path.
        if (Trainer.ProfilePic.StartsWith("http"))
        {

            StartCoroutine(SetImageCoroutine(Trainer.ProfilePic));

        }
        else
        {

            UIImage.sprite = GameResources.Load<Sprite>(Trainer.ProfilePic);
            UIImage.color = Color.white;
            

        }




        Buttons.gameObject.SetActive(true);



        yield break;



    }
}
