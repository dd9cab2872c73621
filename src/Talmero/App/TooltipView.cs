/*
 * Runs the single on-screen tooltip that every TalmeroTooltipTrigger shares through the static
 * Current. A trigger calls ShowLocale or ShowPlain: this fills one reused text view model, records
 * the calling trigger as owner, activates the tooltip rect and places it next to the cursor with
 * TooltipPlacement. Hide only acts for the current owner, so a stale exit cannot close a tooltip
 * that another trigger has just opened. Placement is recomputed whenever the label text changes
 * size.
 */
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// 커서에 붙어 움직이는 툴팁 뷰.
    /// TalmeroTooltipTrigger가 돌려 쓰는 전역 단일 UI입니다.
    ///
    /// _tooltip는 이 컴포넌트와 같은 GameObject에 두지 마세요.
    /// </summary>
    [DisallowMultipleComponent]
    public class TooltipView : TalmeroView
    {
        /// <summary>
        /// Set on initialize and enable, and cleared on disable only when it still points to this
        /// instance. With several views, the most recently enabled one wins.
        /// </summary>
        private static TooltipView s_current;

        [Header("Tooltip")]
        [SerializeField] private RectTransform _tooltip;
        [SerializeField] private TalmeroText _label;
        /// <summary>
        /// Default cursor gap, used when a trigger passes no offset.
        /// </summary>
        [SerializeField] private Vector2 _offset = new Vector2(12f, 12f);

        [Tooltip("포인터가 올라온 뒤 툴팁이 뜨기까지의 기본 지연(초)입니다. 트리거의 Delay가 음수면 이 값을 씁니다.")]
        [SerializeField] private float _delay = 0.4f;

        /// <summary>
        /// Holds the last corner chosen by placement, visible in the inspector.
        /// </summary>
        [SerializeField, ReadOnly] private TooltipCorner _corner;

        /// <summary>
        /// One view model is reused for every show. The label stays bound to it, and each show only
        /// switches its mode and content.
        /// </summary>
        private readonly TalmeroTextVM _content = new TalmeroTextVM();

        /// <summary>
        /// The trigger that last showed the tooltip, or null when hidden.
        /// </summary>
        private TalmeroView _owner;
        private Vector2 _anchor = Vector2.zero;
        private Vector2 _activeOffset = Vector2.zero;

        /// <summary>현재 화면에 띄워진 뷰. 씬에 없으면 null.</summary>
        public static TooltipView Current => s_current;

        private bool IsVisible => _tooltip != null && _tooltip.gameObject.activeSelf;

        /// <summary>기본 hover 지연(초). 트리거가 개별 값을 쓰지 않을 때 사용합니다.</summary>
        public float Delay => _delay;

        #region 공개 API

        /// <summary>로케일 키로 내용을 채워 표시합니다.</summary>
        public void ShowLocale(TalmeroView owner, string group, string key, Vector2 screenPosition, Vector2? offset = null)
        {
            // Both mode flags are set before the locale so the label reads the content as a locale
            // entry rather than leftover plain text.
            _content.PlainTextMode = false;
            _content.LocaleOverride = true;
            _content.SetLocale(group, key);

            Show(owner, screenPosition, offset);
        }

        /// <summary>평문으로 내용을 채워 표시합니다. (로케일 비교 없이 그대로 출력)</summary>
        public void ShowPlain(TalmeroView owner, string text, Vector2 screenPosition, Vector2? offset = null)
        {
            _content.LocaleOverride = false;
            _content.PlainTextMode = true;
            _content.Text = text;

            Show(owner, screenPosition, offset);
        }

        /// <summary>
        /// owner가 표시를 요청했던 툴팁이면 숨깁니다.
        /// 다른 곳이 이미 PointerEnter를 받았다면 건드리지 않습니다. (빠른 커서 이동 대응)
        /// </summary>
        public void Hide(TalmeroView owner)
        {
            // A null owner always hides. A non-null owner that differs from the current one is
            // ignored: when the cursor moves quickly from A to B, A's exit arriving after B's
            // enter leaves B's tooltip up.
            if (owner != null && _owner != null && !ReferenceEquals(_owner, owner))
                return;

            _owner = null;
            SetVisible(false);
        }

        #endregion

        private void Show(TalmeroView owner, Vector2 screenPosition, Vector2? offset)
        {
            _owner = owner;
            _anchor = screenPosition;
            _activeOffset = offset ?? _offset;

            // Activation must come first because UpdatePlacement returns early while the tooltip
            // is inactive.
            SetVisible(true);
            UpdatePlacement();
        }

        private void SetVisible(bool visible)
        {
            if (_tooltip == null) return;
            _tooltip.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Fires while hidden too, but UpdatePlacement ignores it then.
        /// </summary>
        private void OnLabelTextChanged(TalmeroText text)
        {
            // 표시 중 텍스트가 바뀌면 크기가 달라진다 — 방향을 다시 고른다.
            UpdatePlacement();
        }

        /// <summary>
        /// Converts the cursor into the parent layer's local space and lets TooltipPlacement keep
        /// the tooltip inside the parent rect. The null camera in the conversion matches a
        /// screen-space overlay canvas.
        /// </summary>
        private void UpdatePlacement()
        {
            if (_tooltip == null || !IsVisible) return;

            var layer = _tooltip.parent as RectTransform;
            if (layer == null) return;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, _anchor, null, out var cursorInLayer))
                return;

            // The rect size must reflect the current text before placement, or the layout of the
            // previous content would be used.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_tooltip);

            // The corner is stored only for display. Position and pivot are what move the tooltip.
            _corner = TooltipPlacement.Resolve(cursorInLayer, _tooltip.rect.size, layer.rect,
                offset: _activeOffset, out var position, out var pivot);

            _tooltip.pivot = pivot;
            // Resolve works in the layer's local rect coordinates, but anchoredPosition is
            // measured from the center anchor set during initialization, so the rect center is
            // subtracted.
            _tooltip.anchoredPosition = position - layer.rect.center;
        }

        #region TalmeroView

        /// <summary>
        /// Validates the wiring, fixes the anchors, binds the label and registers this view as
        /// Current, then starts hidden.
        /// </summary>
        protected override void InitializeComponentImpl()
        {
            if (_tooltip == null)
            {
                TalmeroDebug.LogError("[TooltipView] _box가 배선되지 않았습니다.", this);
            }
            else if (_tooltip == transform)
            {
                TalmeroDebug.LogError("[TooltipView] _box는 이 컴포넌트의 자식이어야 합니다.", this);
            }
            else
            {
                // 위치를 직접 놓는 요소이므로 anchor를 한 점으로 고정
                _tooltip.anchorMin = new Vector2(0.5f, 0.5f);
                // With both anchors at the parent center, anchoredPosition is a plain offset from
                // the parent center, which UpdatePlacement relies on.
                _tooltip.anchorMax = new Vector2(0.5f, 0.5f);
            }

            if (_label != null)
            {
                // Subscribing before binding means the change raised by the bind itself also
                // triggers placement.
                _label.OnTextChanged += OnLabelTextChanged;
                _label.Bind(_content);
            }

            // Until a trigger supplies one, the active offset equals the default.
            _activeOffset = _offset;
            s_current = this;
            SetVisible(false);
        }

        protected override void OnEnableImpl() => s_current = this;

        /// <summary>
        /// The owner is dropped so that any later Hide call hides unconditionally.
        /// </summary>
        protected override void OnDisableImpl()
        {
            if (ReferenceEquals(s_current, this))
                s_current = null;

            _owner = null;
        }

        /// <summary>
        /// This view binds no external view model. Its only content comes through ShowLocale and
        /// ShowPlain.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel) => false;
        protected override void UnbindImpl(IViewModel viewModel) { }

        #endregion
    }
}
