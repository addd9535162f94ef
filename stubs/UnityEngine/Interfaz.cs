// Stand-in for the Unity engine (not Unity): the UI widgets, their events and the event system.
// The console start is their screen and mouse.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> oyentes = new List<UnityAction>();
        public void AddListener(UnityAction call) { oyentes.Add(call); }
        public void Invoke() { foreach (UnityAction a in oyentes.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        internal override void AlAgregar()
        {
            base.AlAgregar();
            current = this;
        }

        /// <summary>
        /// Only the object is stored: unlike Unity, no deselect or select events are sent to the
        /// old or new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }

    public class StandaloneInputModule : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class Text : Graphic
    {
        public Font font { get; set; }
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; }
        public int resizeTextMaxSize { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
        public Navigation navigation { get; set; }

        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        private string escrito = "";
        private bool activo;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public ContentType contentType { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; }
        public int caretWidth { get; set; } = 1;
        public int caretPosition { get; set; }

        // Lo escrito no pasa del límite; se ve en el texto, o la ayuda si está vacío.
        public string text
        {
            get { return escrito; }
            set
            {
                // Unlike Unity's InputField, this stub does no content-type validation, does not
                // strip newlines for SingleLine, and raises no onValueChanged; only the character
                // limit and password masking apply.
                escrito = value ?? "";
                if (characterLimit > 0 && escrito.Length > characterLimit) escrito = escrito.Substring(0, characterLimit);
                if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', escrito.Length) : escrito;
                if (placeholder != null) placeholder.enabled = escrito.Length == 0;
            }
        }

        public bool isFocused
        {
            get { return activo && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }

        /// <summary>
        /// Focus takes effect at once here, so isFocused is true right after this call; Unity's
        /// InputField only becomes focused on its next update.
        /// </summary>
        public void ActivateInputField()
        {
            Select();
            activo = true;
        }

        /// <summary>
        /// shift is ignored and the caret simply moves to the end; Unity extends the selection to
        /// the end when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = escrito.Length; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        /// <summary>
        /// This defaults to Unrestricted here, while Unity's ScrollRect starts as Elastic.
        /// </summary>
        public MovementType movementType { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
    }

    public class RectMask2D : MonoBehaviour { }
    public class GraphicRaycaster : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
    }
}
