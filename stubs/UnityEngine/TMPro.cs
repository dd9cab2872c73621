// Stand-in for TextMesh Pro (see README.md): text components hold their text, font and style and
// measure it simply (a character is half the font size wide, a line one font size high); the input
// field holds its text and focus and raises its events. Nothing is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A font for TextMesh Pro: a named asset.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        Midline = 4098,
        Baseline = 2050,
        Capline = 8194,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex _tags = new Regex("<[^<>]*>", RegexOptions.Compiled);

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public TMP_FontAsset font { get => _font; set => _font = value; }
        public float fontSize { get => _fontSize; set => _fontSize = value; }
        public TextAlignmentOptions alignment { get => _alignment; set => _alignment = value; }

        /// <summary>
        /// Nothing is laid out, so no text is cut off.
        /// </summary>
        public bool isTextTruncated => false;

        /// <summary>
        /// The lines of the text without its rich-text tags.
        /// </summary>
        private string[] Lines => _tags.Replace(_text, string.Empty).Split('\n');

        /// <summary>
        /// The longest line's characters times half the font size.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
                return longest * _fontSize * 0.5f;
            }
        }

        /// <summary>
        /// The number of lines times the font size (0 for no text).
        /// </summary>
        public float preferredHeight => _text.Length == 0 ? 0f : Lines.Length * _fontSize;

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// A text input field. Selecting it (EventSystem) focuses it and raises onSelect; Return or
    /// Enter while focused raises onSubmit then onEndEdit; Escape restores the text it had when
    /// focused and ends the edit; deselecting ends the edit (onEndEdit) and raises onDeselect.
    /// Setting text raises onValueChanged when it changes.
    /// </summary>
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom,
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private TMP_Text _textComponent;
        [SerializeField] private Graphic _placeholder;
        [SerializeField] private TMP_FontAsset _fontAsset;
        [SerializeField] private float _pointSize = 14f;
        [SerializeField] private ContentType _contentType;
        [SerializeField] private bool _readOnly;
        [SerializeField] private Color _selectionColor = new Color(0.65882355f, 0.80784315f, 1f, 0.7529412f);
        [SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent _onSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent _onSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent _onDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();
        [NonSerialized] private bool _focused;
        [NonSerialized] private int _caretPosition;
        [NonSerialized] private string _textOnFocus;

        /// <summary>
        /// Kept for typed characters; nothing is typed into the stand-in's fields (set text).
        /// </summary>
        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (_text == value) return;
            _text = value;
            if (_textComponent != null) _textComponent.text = value;
            _caretPosition = Math.Min(_caretPosition, value.Length);
            if (sendCallback) _onValueChanged.Invoke(value);
        }

        public TMP_Text textComponent { get => _textComponent; set => _textComponent = value; }
        public Graphic placeholder { get => _placeholder; set => _placeholder = value; }

        public TMP_FontAsset fontAsset
        {
            get => _fontAsset;
            set
            {
                _fontAsset = value;
                if (_textComponent != null) _textComponent.font = value;
            }
        }

        public float pointSize
        {
            get => _pointSize;
            set
            {
                _pointSize = value;
                if (_textComponent != null) _textComponent.fontSize = value;
            }
        }

        public ContentType contentType { get => _contentType; set => _contentType = value; }
        public bool readOnly { get => _readOnly; set => _readOnly = value; }
        public Color selectionColor { get => _selectionColor; set => _selectionColor = value; }
        public bool isFocused => _focused;

        public int caretPosition
        {
            get => _caretPosition;
            set => _caretPosition = Math.Clamp(value, 0, _text.Length);
        }

        public SubmitEvent onEndEdit { get => _onEndEdit; set => _onEndEdit = value; }
        public SubmitEvent onSubmit { get => _onSubmit; set => _onSubmit = value; }
        public SelectionEvent onSelect { get => _onSelect; set => _onSelect = value; }
        public SelectionEvent onDeselect { get => _onDeselect; set => _onDeselect = value; }
        public OnChangeEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        /// <summary>
        /// Focuses the field: through the current EventSystem's selection when there is one.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !interactable) return;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting)
            {
                es.SetSelectedGameObject(gameObject);
                return;
            }
            Focus();
        }

        private void Focus()
        {
            if (_focused) return;
            _focused = true;
            _textOnFocus = _text;
            _caretPosition = _text.Length;
        }

        /// <summary>
        /// Ends the edit: onEndEdit is raised if the field was focused.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!_focused) return;
            _focused = false;
            _onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _onSelect.Invoke(_text);
            if (IsActive() && interactable) Focus();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            _onDeselect.Invoke(_text);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !interactable) return;
            if (!_focused)
            {
                Focus();
                return;
            }
            _onSubmit.Invoke(_text);
            DeactivateInputField();
        }

        protected virtual void LateUpdate()
        {
            if (!_focused) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                text = _textOnFocus ?? string.Empty;
                DeactivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                _onSubmit.Invoke(_text);
                DeactivateInputField();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
