// Stand-in for the Unity engine: the UI pieces. They hold data only (texts, images, the state of
// buttons and toggles); the Player's `screen` command prints them and `click` touches them.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        /// <summary>
        /// The body is empty, so nothing is marked for rebuild, unlike Unity, which schedules the
        /// graphic's mesh to be rebuilt.
        /// </summary>
        public void SetVerticesDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string value = string.Empty;

        public FontStyle fontStyle { get; set; }

        public string text
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        public Sprite overrideSprite { get; set; }

        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Toggle : Selectable
    {
        private bool on = true;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class InputField : Selectable
    {
        private string value = string.Empty;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? string.Empty;
                if (this.value != v)
                {
                    this.value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    // Nothing is drawn, so a mesh has no vertices.
    public class VertexHelper
    {
        public int currentVertCount
        {
            get { return 0; }
        }

        /// <summary>
        /// The vertex is left as passed and SetUIVertex stores nothing, whereas Unity reads and
        /// writes the vertex at index i of the mesh.
        /// </summary>
        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public struct UIVertex
    {
        public Color color;
    }
}
