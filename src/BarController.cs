/*
 * Animates a UI fill bar toward the fraction Value / Max by resizing the Overlay's RectTransform
 * width and the RawImage's uvRect width together, and tints it between EmptyColor and FullColor by
 * that fraction. Immediate and UpdateSize both capture the overlay's full width the first time
 * either one runs, with the shown fraction starting at zero. Update eases the bar every frame,
 * Immediate snaps it, and WaitForComplete lets a coroutine wait until the eased bar reaches its
 * target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BarController : MonoBehaviour {
    public Color FullColor = Color.green;
    public Color EmptyColor = Color.red;
    public float Max;
    public float Value;
    public Transform Overlay;
    public float BarSpeed = 4f;
    public RawImage OverlayImage;
    public Text UILabel;
    public Text UIBarName;
    public string LabelFormat;
    RectTransform rectTransform;
    /// <summary>
    /// Overlay width at a full bar, read from sizeDelta on the first size update; every later width
    /// is this times the shown fraction.
    /// </summary>
    float startWidth;
    /// <summary>
    /// Cached copy whose width holds the fraction currently shown; Rect is a struct, so each change
    /// is written back to OverlayImage.uvRect.
    /// </summary>
    Rect overlayUvRect;
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Runs every frame, so values given to SetValue without Immediate appear as an animation.
        UpdateSize();
    }
    public void SetValue(float value, float max) {
        Value = value;
        Max = max;
    }
    public void SetValue(float value, float max, bool Immediate) {
        Value = value;
        Max = max;
        if (Immediate) this.Immediate();
    }
    public void Immediate() {
        if (rectTransform == null) {
            rectTransform = Overlay.GetComponent<RectTransform>();
            startWidth = rectTransform.sizeDelta.x;
            overlayUvRect = OverlayImage.uvRect;
            // The shown fraction starts at zero, so the first eased updates grow the bar from
            // empty.
            overlayUvRect.width = 0f;
        }

        float destinationWidth = 0f;
        if (Max > 0f) {
            // Value 30 with Max 120 gives 0.25; a Value above Max clamps to 1, and a Max of zero
            // or less gives 0.
            destinationWidth = Mathf.Min(1f, Value / Max);
        } else {
            destinationWidth = 0f;
        }
        rectTransform.sizeDelta = new Vector2(destinationWidth * startWidth, rectTransform.sizeDelta.y);
        overlayUvRect.width = destinationWidth;
        OverlayImage.uvRect = overlayUvRect;
        OverlayImage.color = Color.Lerp(EmptyColor, FullColor, OverlayImage.uvRect.width);
    }
    public void SetLabelName(string name) {
        if (UIBarName != null) UIBarName.text = name;
    }
    public IEnumerator WaitForComplete() {
        float destinationWidth = 0f;
        if (Max > 0f) {
            destinationWidth = Mathf.Min(1f, Value / Max);
        } else {
            destinationWidth = 0f;
        }
        // Uses the same threshold as UpdateSize, which snaps once the gap is within one frame's
        // deltaTime, so the loop ends on that snap.
        while (Mathf.Abs(destinationWidth - overlayUvRect.width) > Time.deltaTime) {
            UpdateSize();
            yield return new WaitForEndOfFrame();
        }
    }
    public void UpdateSize() {
        if (rectTransform == null) {
            rectTransform = Overlay.GetComponent<RectTransform>();
            startWidth = rectTransform.sizeDelta.x;
            overlayUvRect = OverlayImage.uvRect;
            overlayUvRect.width = 0f;
        }

        float destinationWidth = 0f;
        if (Max > 0f) {
            destinationWidth = Mathf.Min(1f, Value / Max);
        } else {
            destinationWidth = 0f;
        }

        float stepWidth = destinationWidth;
        // A larger gap moves BarSpeed * deltaTime of the remaining distance: with deltaTime 0.02
        // and BarSpeed 4, going from 0 to 1 gives 0.08 this frame. A smaller gap snaps to the
        // target so the easing ends.
        if (Mathf.Abs(destinationWidth - overlayUvRect.width) > Time.deltaTime) {
            stepWidth = Mathf.Lerp(overlayUvRect.width, destinationWidth, Time.deltaTime * BarSpeed);
        } else {
            stepWidth = destinationWidth;
        }

        if (UILabel != null) {
            // The label follows the bar instead of the target: with Max 100, Value 80, target 0.8
            // and step 0.5, delta is 30 and the label shows 50. LabelFormat receives that whole
            // number as {0} and Max as {1}.
            float delta = Max * (destinationWidth - stepWidth);
            int currentValue = (int)(Value - delta);
            UILabel.text = string.Format(LabelFormat, currentValue, Max);
        }
        rectTransform.sizeDelta = new Vector2(stepWidth * startWidth, rectTransform.sizeDelta.y);
        overlayUvRect.width = stepWidth;
        OverlayImage.uvRect = overlayUvRect;
        OverlayImage.color = Color.Lerp(EmptyColor, FullColor, OverlayImage.uvRect.width);
    }
}
