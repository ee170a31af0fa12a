// Stand-in for the Unity engine: uGUI (UnityEngine.UI) components as data holders; Button is clicked by the player's `tap`.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// These components only store values; nothing is drawn, laid out or scrolled.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        private Color graphicColor = new Color(1f, 1f, 1f, 1f);
        private bool raycast = true;

        public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
        public virtual bool raycastTarget { get { return raycast; } set { raycast = value; } }
        public RectTransform rectTransform { get { return gameObject.transform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string value = "";

        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }

        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData _event_data)
        {
            // Only active-and-enabled is checked; Unity's Button also needs the left button and an
            // interactable Selectable.
            if (isActiveAndEnabled)
                onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        private string value = "";

        public string text { get { return value; } set { this.value = value ?? ""; } }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public float verticalNormalizedPosition { get; set; } = 1f;

        /// <summary>
        /// Drags are ignored, while Unity's ScrollRect moves its content.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData _event_data) { }
        public virtual void OnDrag(PointerEventData _event_data) { }
        public virtual void OnEndDrag(PointerEventData _event_data) { }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow
    {
    }
}
