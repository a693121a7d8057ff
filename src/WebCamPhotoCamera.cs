/*
 * Captures a photo from the device camera or the gallery and hands its bytes to a callback.
 * OpenFor stores the callback and prompt and activates the object; OnEnable then starts TryStart,
 * which asks for camera permission and plays the webcam into the target image. TakePhoto grabs one
 * PNG frame and stops the camera, ConfirmPhoto sends it with code 1 and deactivates the object,
 * and CancelPhoto restarts the camera. A denied permission reports code -1 with null bytes. While
 * the live camera is shown, Update keeps the preview upright and correctly proportioned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WebCamPhotoCamera : MonoBehaviour
{
    /// <summary>
    /// Created once in Start and reused for every session, which only plays and stops it.
    /// </summary>
    WebCamTexture webCamTexture;

    public RawImage targetImage;


    /// <summary>
    /// Called with 1 and the photo bytes on confirm, or with -1 and null when permission is denied.
    /// </summary>
    System.Action<int, byte[]> CallbackAction;

    public GameObject ConfirmPhotoPanel;

    public GameObject TakePhotoPanel;

    /// <summary>
    /// PNG bytes from the camera, or the picked file's bytes unchanged when they come from the
    /// gallery.
    /// </summary>
    byte[] lastPhotoBytes;

    public Text RequestText;

    public void OpenFor(string RequestMessage,System.Action<int,byte[]> Callback)
    {
        this.CallbackAction = Callback;
        this.RequestText.text = RequestMessage;
        gameObject.SetActive(true);
    }

    public void PickFromGallery()
    {
        NativeGallery.GetImageFromGallery((selection) =>
        {
            // A cancelled pick leaves the camera running and the panel unchanged. So does a file
            // that fails to decode, whose texture is destroyed.
            if (string.IsNullOrEmpty(selection))
                return;

            byte[] fileData = System.IO.File.ReadAllBytes(selection);
            Texture2D tex = new Texture2D(4, 4);

            if (tex.LoadImage(fileData))
            {
                StopCamera();
                lastPhotoBytes = fileData;
                targetImage.texture = tex;
                // Clearing showingCamera makes Update reset the rotation and UV flip that apply
                // only to the camera feed.
                showingCamera = false;
                TakePhotoPanel.SetActive(false);
                ConfirmPhotoPanel.SetActive(true);
            }
            else
            {
                Destroy(tex);
            }
        }, RequestText.text, "image/*", -1);
    }

    void Start()
    {
       var device = WebCamTexture.devices;
        foreach (var item in device)
            Debug.Log(item.name);
        // This uses the first device listed, or the default one when none is listed. The
        // requested 480x800 is only a hint, and the delivered size may differ.
        webCamTexture = new WebCamTexture(device.Length > 0 ? device[0].name : string.Empty);
        webCamTexture.requestedWidth = 480;
        webCamTexture.requestedHeight = 800;
    }

    void StopCamera()
    {
        webCamTexture.Stop();

    }

    void StartCamera()
    {
        StartCoroutine("TryStart");
    }

    private void OnEnable()
    {
        StartCamera();
    }
    private void OnDisable()
    {
        if (this.webCamTexture != null && this.webCamTexture.isPlaying)
            StopCamera();

    }
    IEnumerator TryStart()
    {
        Debug.Log("[CAMERA] trying start ..");
        // Panels are reset first, so CancelPhoto returns the user to the capture view.
        this.TakePhotoPanel.SetActive(true);
        this.ConfirmPhotoPanel.SetActive(false);
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            Debug.Log("[CAMERA] play!");
            targetImage.texture = webCamTexture;
            showingCamera = true;
            webCamTexture.Play();
        }
        else
        {
            Debug.Log("[CAMERA] no auth");
            this.CallbackAction(-1, null);
            gameObject.SetActive(false);

        }


    }

    IEnumerator TryTakePhoto()
    {
        // Does nothing when the camera is not playing, for example before permission was granted.
        if (webCamTexture.isPlaying)
        {
            yield return new WaitForEndOfFrame();
            // The copy uses the camera's delivered size, not the requested 480x800.
            Texture2D photo = new Texture2D(webCamTexture.width, webCamTexture.height);
            photo.SetPixels(webCamTexture.GetPixels());
            photo.Apply();
            lastPhotoBytes = photo.EncodeToPNG();
            // Only the encoded bytes are kept, and the temporary texture is destroyed to free it.
            Destroy(photo);
            StopCamera();
            TakePhotoPanel.SetActive(false);
            ConfirmPhotoPanel.SetActive(true);
        }
    }


    public void TakePhoto()
    {
        StartCoroutine("TryTakePhoto");

    }

    public void ConfirmPhoto()
    {
        CallbackAction(1, lastPhotoBytes);
        // Deactivation triggers OnDisable, which stops the camera if it is still playing.
        gameObject.SetActive(false);
    }

    public void CancelPhoto()
    {
        // The previous photo bytes are kept until a new photo is taken or picked.
        this.StartCamera();
        return;
    }

    bool showingCamera;

    void Update()
    {
        if (showingCamera)
        {


            // Widths under 100 are treated as not yet the real frame size, so layout waits for a
            // later frame.
            if (webCamTexture.width < 100)
            {
                Debug.Log("Still waiting another frame for correct info...");
                Debug.Log("width is: " + webCamTexture.width);
                return;
            }


            // figure out how much to rotate the image
            int rotationAngle = webCamTexture.videoRotationAngle;

            // deal with the mirroring issue
            int angle = -rotationAngle;
            if (webCamTexture.videoVerticallyMirrored)
            {
                // Example: a rotation of 90 gives -90, and a vertically mirrored feed adds 180,
                // which makes 90.
                angle += 180;
            }
            targetImage.rectTransform.localEulerAngles = new Vector3(0, 0, angle);

            // figure out aspect ratios to use
            float webcamAspect = (float)webCamTexture.width / (float)webCamTexture.height;
            AspectRatioFitter fitter = targetImage.GetComponent<AspectRatioFitter>();
            // targetImage needs an AspectRatioFitter; a 640x480 feed, for example, gives 1.333.
            fitter.aspectRatio = webcamAspect;

            // deal with the mirroring issue
            if (webCamTexture.videoVerticallyMirrored)
            {
                targetImage.uvRect = new Rect(1, 0, -1, 1);  // means flip on vertical axis
            }
            else
            {
                targetImage.uvRect = new Rect(0, 0, 1, 1);  // means no flip
            }
        }
        else
        {
        
            // Gallery images need no rotation or flip, so both are reset.
            targetImage.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
            targetImage.uvRect = new Rect(0, 0, 1, 1);
        }
    }

}
