/*
 * Base preview panel for a tapped world entity. OpenForEntity records the entity type and id,
 * optionally with data already in hand, and opens the menu. When the panel is enabled, the
 * inherited cycle clears the UI, fetches details from the server unless data was supplied, and
 * draws them through SetupUI, which subclasses override to change how the picture and colours
 * appear. LastResponse carries the reply from UpdateData to UpdateUI and SetupUI, and Enter and
 * EnterWithState are hooks that subclasses extend. Players can also photograph the entity and
 * upload the picture.
 */
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol;
using BattleLib.Protocol.RPC;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game Script
/// 
/// GenericEntityPreviewPanel Script, used as base class for displaying the detail in the preview panel
/// when you tap over the entity
/// </summary>
public class GenericEntityPreviewPanel : BasicController
{
    public Text UIName;

    public Text UILevel;

    public Text UIDescriptions;

    public Text UIStartsAt;

    public Text UIMaxPlayers;

    public Text UIEnemyName;

    public Image UIImage;

    public Transform Buttons;

    protected string EntityId;
    protected string EntityType;
    /// <summary>
    /// Holds the reply between UpdateData and UpdateUI; a new holder is made on every update.
    /// </summary>
    protected ServerResponseHolder<EntityInformationResponse> LastResponse;
    /// <summary>
    /// Data supplied by the caller; when it is set, no server request is made and ClearUI fills the
    /// UI from it right away.
    /// </summary>
    private EntityInformationResponse ProvidedData;

    public virtual bool IsTakePhotoAvaible()
    {
        return false;
    }

    public virtual void TakePhoto(WebCamPhotoCamera PhotoTaker)
    {
        // The callback uploads only when the camera reports 1 and returns bytes; every other
        // outcome is dropped.
        PhotoTaker.OpenFor("Scatta una foto per " + UIName.text, (int r, byte[] bytes) =>
        {
            if (r == 1 && bytes != null)
            {
                SendPhoto(bytes);
            }
        });
    }

    public virtual void SendPhoto(byte[] bytes)
    {
        Debug.Log("[PHOTO] Sto per inviare " + bytes.Length + " bytes ...");

        StartCoroutine(UploadPhotoForEntity(bytes));
    }

    private IEnumerator UploadPhotoForEntity(byte[] bytes)
    {
        SetMessage("Sto inviando la foto, ci vorrà qualche minuto ... ");
        LoadingPanel.Show();

        ServerResponseHolder<GenericResultResponse<string>> response =
            new ServerResponseHolder<GenericResultResponse<string>>();
        // The call yields until the server has answered into response.
        yield return ServerScript.Server.UploadPhotoForEntity(EntityType, EntityId, bytes, response);

        if (response.IsError())
        {
            SetMessage("Si è verificato un errore durante l'invio! Riprova in un secondo momento!");
        }
        else if (response.Data.Result == "OK")
        {
            SetMessage(
                "Foto inviata, grazie della collaborazione!\n" + 
                "Non appena il nostro staff valuterà questa foto verrai informato!");
        }
        else
        {
            // Any reply whose result is not OK lands here.
            SetMessage("La foto è stata rifiutata, riprova!");
        }

        // Keeps the final message readable for 3 seconds before the loading panel is hidden.
        yield return new WaitForSeconds(3);

        LoadingPanel.Hide();
    }

    public void OpenForEntity(string EntityType, string EntityId)
    {
        this.EntityId = EntityId;
        this.EntityType = EntityType;

        // Clearing earlier supplied data forces a server fetch for this entity.
        ProvidedData = null;

        Open();
    }

    public void OpenForEntity(string EntityType, string EntityId, EntityInformationResponse ProvidedData)
    {
        this.EntityId = EntityId;
        this.EntityType = EntityType;

        this.ProvidedData = ProvidedData;

        Open();
    }

    protected override void ClearUI()
    {
        // With supplied data, the UI is filled at once, before the refresh has finished.
        if (ProvidedData == null)
        {
            UIName.text = string.Empty;
            UIName.color = Color.white;
            UIDescriptions.text = string.Empty;
            UIDescriptions.color = Color.white;
            UIImage.color = new Color(0, 0, 0, 0);
            Buttons.gameObject.SetActive(false);
        }
        else
        {
            UIName.text = ProvidedData.Name;
            UIDescriptions.text = ProvidedData.Description;
            UIImage.sprite = GameResources.Load<Sprite>("Overworld/" + ProvidedData.Picture + ".png");
            UIImage.color = Color.white;

            UIName.color = GetColorFromHex(ProvidedData.HexName);
            UIDescriptions.color = GetColorFromHex(ProvidedData.HexDescription);
        }
    }

    protected override IEnumerator UpdateData()
    {
        if (ProvidedData == null)
        {
            // The loading panel stays visible until UpdateUI has drawn a valid entity.
            LoadingPanel.SetVisible(true);

            LastResponse = new ServerResponseHolder<EntityInformationResponse>();

            // Without an id, no request is made, and the new empty holder is left for UpdateUI.
            if (string.IsNullOrEmpty(EntityId))
                yield break;

            yield return ServerScript.Server.GetEntityDetails(EntityType, EntityId, LastResponse);
        }
        else
        {
            // The data is wrapped in a holder with an empty Error, so UpdateUI handles supplied
            // data the same way as a fetched reply.
            LastResponse = new ServerResponseHolder<EntityInformationResponse>()
            {
                Error = string.Empty,
                Data = ProvidedData
            };

            yield break;
        }
    }

    protected override IEnumerator UpdateUI()
    {
        // On an error or an unknown entity, the loading panel stays up with the message and the
        // buttons stay hidden.
        if (LastResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");

            yield break;
        }

        // An empty name is taken to mean the entity was not found.
        if (string.IsNullOrEmpty(LastResponse.Data.Name))
        {
            InvalidEntity();
            yield break;
        }

        Buttons.gameObject.SetActive(true);

        SetupUI();

        LoadingPanel.SetVisible(false);

    }

    internal virtual void InvalidEntity()
    {
        SetMessage("Spiacente, non riesco a trovare quello che cerchi!");
    }

    internal virtual void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        // Picture names map to overworld resource paths; for example, "tower" becomes
        // Overworld/tower.png.
        UIImage.sprite = GameResources.Load<Sprite>("Overworld/" + LastResponse.Data.Picture + ".png");
        UIImage.color = Color.white;

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);
    }

    public virtual void Enter()
    {
        SystemAudio.Instance.PlayCursor();
    }

    public virtual void EnterWithState(CurrentBuildingDefinition state)
    {
        SystemAudio.Instance.PlayCursor();
    }

    protected string ProcessPictureUrl(string Picture)
    {
        // The marker "@p" asks the server for the entity's uploaded photo.
        if (Picture == "@p")
            return ServerScript.Server.GetWorldEntityPhotoUrl(EntityType, EntityId);

        // Full http addresses pass through unchanged; other names become artwork paths, for
        // example "gym" becomes Overworld/gym_artwork.png.
        return Picture.StartsWith("http") ? Picture : ("Overworld/" + Picture + "_artwork.png");
    }

    public override void SetDataForUI(string data)
    {
        // Replaces only the data inside the existing holder, so LastResponse must already exist
        // from an earlier UpdateData.
        LastResponse.Data = JsonConvert.DeserializeObject<EntityInformationResponse>(data);
        StartCoroutine(UpdateUI());
    }
}
