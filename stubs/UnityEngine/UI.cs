// Stand-in for the Unity UI package (see README.md): UnityEvents, and UI components that hold their
// values and raise their events (Button.onClick, Slider.onValueChanged, ScrollRect.onValueChanged).
// Nothing is drawn and layouts are not recomputed.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A list of listeners, called in the order they were added. A listener added during Invoke
    /// takes effect at the next Invoke.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate listener)
        {
            if (listener != null) _listeners.Add(listener);
        }

        protected Delegate[] Listeners => _listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in Listeners)
                listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in Listeners)
                listener(arg0);
        }
    }

}

namespace UnityEngine
{
    /// <summary>
    /// The root of a UI hierarchy; a world-space canvas is drawn for its worldCamera. The stand-in
    /// keeps the camera.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    /// <summary>
    /// Fades a UI hierarchy as a whole: alpha 0 is invisible, 1 opaque. The stand-in keeps the
    /// value.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>
    /// Something drawn in a UI rectangle: holds its colour and material.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;

        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Material _material;

        private static Material DefaultMaterial => _defaultMaterial ??= new Material { name = "Default UI Material" };

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        /// <summary>
        /// The material set, or the shared default one.
        /// </summary>
        public virtual Material material
        {
            get => _material != null ? _material : DefaultMaterial;
            set => _material = value;
        }

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>
        /// Asks for the mesh to be rebuilt. Nothing is drawn, so nothing happens.
        /// </summary>
        public virtual void SetVerticesDirty() { }

        /// <summary>
        /// Tints the drawn colour towards the target (the colour property is unchanged). Nothing is
        /// drawn, so nothing happens.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;
        [NonSerialized] private Sprite _overrideSprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        /// <summary>
        /// Drawn in place of the sprite when set; reads the sprite when not.
        /// </summary>
        public Sprite overrideSprite
        {
            get => _overrideSprite != null ? _overrideSprite : _sprite;
            set => _overrideSprite = value;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture _texture;

        public Texture texture { get => _texture; set => _texture = value; }
    }

    /// <summary>
    /// A UI control that can be interacted with and selected.
    /// </summary>
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation,
        }

        [SerializeField] private bool _interactable = true;
        [SerializeField] private Transition _transition = Transition.ColorTint;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState _spriteState;
        [SerializeField] private Graphic _targetGraphic;
        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        public Transition transition { get => _transition; set => _transition = value; }
        public ColorBlock colors { get => _colors; set => _colors = value; }
        public SpriteState spriteState { get => _spriteState; set => _spriteState = value; }
        public Graphic targetGraphic { get => _targetGraphic; set => _targetGraphic = value; }
        public Navigation navigation { get => _navigation; set => _navigation = value; }

        /// <summary>
        /// Makes this the current EventSystem's selected object.
        /// </summary>
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>
    /// Raises onClick when clicked or submitted while active and interactable.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        private void Press()
        {
            if (!IsActive() || !interactable) return;
            _onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Press();

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>
    /// A value between minValue and maxValue (whole numbers when wholeNumbers); onValueChanged is
    /// raised whenever the value changes, except through SetValueWithoutNotify.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value) return;
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value) return;
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                if (_wholeNumbers == value) return;
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public virtual float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, Math.Min(_minValue, _maxValue), Math.Max(_minValue, _maxValue));
            return _wholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (_value == newValue) return;
            _value = newValue;
            if (sendCallback) _onValueChanged.Invoke(newValue);
        }
    }

    /// <summary>
    /// A scroll bar; the stand-in's are never moved.
    /// </summary>
    public class Scrollbar : Selectable
    {
    }

    /// <summary>
    /// A scrolled view of its content rectangle through its viewport. Nothing drags or moves it by
    /// itself; whenever the content's anchoredPosition changes, onValueChanged is raised (with the
    /// normalised scroll position) at the next LateUpdate.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport,
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private bool _horizontal = true;
        [SerializeField] private bool _vertical = true;
        [SerializeField] private Scrollbar _horizontalScrollbar;
        [SerializeField] private Scrollbar _verticalScrollbar;
        [SerializeField] private ScrollbarVisibility _horizontalScrollbarVisibility;
        [SerializeField] private ScrollbarVisibility _verticalScrollbarVisibility;
        [SerializeField] private ScrollRectEvent _onValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2? _previousPosition;

        public RectTransform content { get => _content; set => _content = value; }
        public RectTransform viewport { get => _viewport; set => _viewport = value; }
        public bool horizontal { get => _horizontal; set => _horizontal = value; }
        public bool vertical { get => _vertical; set => _vertical = value; }
        public Scrollbar horizontalScrollbar { get => _horizontalScrollbar; set => _horizontalScrollbar = value; }
        public Scrollbar verticalScrollbar { get => _verticalScrollbar; set => _verticalScrollbar = value; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get => _horizontalScrollbarVisibility; set => _horizontalScrollbarVisibility = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => _verticalScrollbarVisibility; set => _verticalScrollbarVisibility = value; }
        public ScrollRectEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        /// <summary>
        /// Stops inertial scrolling; nothing scrolls by itself in the stand-in.
        /// </summary>
        public void StopMovement() { }

        /// <summary>
        /// For each axis, the fraction of the content's hidden part that lies below (or left of)
        /// the view: 0 at the bottom (left), 1 at the top (right).
        /// </summary>
        private Vector2 NormalizedPosition()
        {
            var view = _viewport != null ? _viewport : (RectTransform)transform;
            Rect viewBounds = view.rect;
            var corners = new Vector3[4];
            _content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector2 p = view.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            var result = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float hidden = (max[axis] - min[axis]) - viewBounds.size[axis];
                result[axis] = hidden <= 0f
                    ? (viewBounds.min[axis] > min[axis] ? 1f : 0f)
                    : (viewBounds.min[axis] - min[axis]) / hidden;
            }
            return result;
        }

        protected virtual void LateUpdate()
        {
            if (_content == null) return;
            Vector2 position = _content.anchoredPosition;
            if (_previousPosition.HasValue && _previousPosition.Value != position)
                _onValueChanged.Invoke(NormalizedPosition());
            _previousPosition = position;
        }
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int _left;
        [SerializeField] private int _right;
        [SerializeField] private int _top;
        [SerializeField] private int _bottom;

        public int left { get => _left; set => _left = value; }
        public int right { get => _right; set => _right = value; }
        public int top { get => _top; set => _top = value; }
        public int bottom { get => _bottom; set => _bottom = value; }
    }

    /// <summary>
    /// Lays out its children. The stand-in keeps the settings; nothing is laid out.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset _padding = new RectOffset();

        public RectOffset padding { get => _padding; set => _padding = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;

        public float spacing { get => _spacing; set => _spacing = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    /// <summary>
    /// The sizes a layout group should give its object; -1 means not set. The stand-in keeps them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float _minWidth = -1;
        [SerializeField] private float _preferredWidth = -1;
        [SerializeField] private float _flexibleWidth = -1;

        public float minWidth { get => _minWidth; set => _minWidth = value; }
        public float preferredWidth { get => _preferredWidth; set => _preferredWidth = value; }
        public float flexibleWidth { get => _flexibleWidth; set => _flexibleWidth = value; }
    }

    /// <summary>
    /// Resizes its rectangle to its content. The stand-in lays nothing out.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }

    /// <summary>
    /// Layout rebuilding. The stand-in lays nothing out.
    /// </summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>
    /// The vertices and triangles a graphic is built from. Nothing is drawn, so only the vertices
    /// are kept (they are read back); the triangles are not.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();

        public int currentVertCount => _vertices.Count;

        public void Clear() => _vertices.Clear();

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
            => _vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });

        public void AddTriangle(int idx0, int idx1, int idx2) { }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _vertices[i];
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    /// <summary>
    /// Changes the mesh of the graphic on the same object before it is drawn.
    /// </summary>
    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>
    /// The legacy text input field: holds its focus state (selected through the EventSystem).
    /// </summary>
    public class InputField : Selectable
    {
        [SerializeField] private bool _readOnly;
        [NonSerialized] private bool _focused;

        public bool readOnly { get => _readOnly; set => _readOnly = value; }
        public bool isFocused => _focused;

        public override void OnSelect(BaseEventData eventData) => _focused = true;
        public override void OnDeselect(BaseEventData eventData) => _focused = false;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        public Mode mode { get; set; }

        internal static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
}
