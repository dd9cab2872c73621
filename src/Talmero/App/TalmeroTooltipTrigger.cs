/*
 * Shows the shared TooltipView after the pointer has rested on this element for a delay. Pointer
 * enter starts a cancellable UniTask wait, and pointer exit or disable cancels it and asks the
 * view to hide. Text is chosen in a fixed order: the linked TMP text's current string, then the
 * plain text field, then the locale group/key. The trigger binds no view model. The single _cts
 * field ensures only the most recent pending show can complete.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Talmero.App
{
    /// <summary>
    /// TalmeroView 기반 툴팁 트리거.
    /// 커서가 이 요소 위에 (Hover Delay초) 이상 머물면 TooltipView에 내용을 띄웁니다.
    ///
    /// VM은 바인딩하지 않으며, 내용은 Text Source(자기 TMP의 문자열)·
    /// Plain Text·Locale 키로 직접 지정합니다.
    /// </summary>
    [DisallowMultipleComponent]
    public class TalmeroTooltipTrigger : TalmeroView, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// When set, this takes priority over both the plain text and the locale key, even if its
        /// current string is empty.
        /// </summary>
        [Header("Tooltip")]
        [Tooltip("이 텍스트가 표시 중인 문자열을 그대로 툴팁에 씁니다. 잘려 보이는(collapse된) 라벨의 전문을 보여줄 때 사용합니다.\nTalmeroText·TalmeroSelectableText·TalmeroToggleText 모두 TextMeshProUGUI 위에 있으므로 그대로 드래그하면 됩니다.")]
        [SerializeField] private TMP_Text _textSource;

        /// <summary>
        /// Only consulted when no text source is assigned.
        /// </summary>
        [Tooltip("로케일 키 대신 표시할 평문입니다. 비어 있으면 위의 Locale Group/Key를 사용합니다.")]
        [SerializeField] private string _plainText = "";

        [Tooltip("체크하면 아래 Offset을 사용하고, 끄면 TooltipView의 기본 오프셋을 사용합니다.")]
        [SerializeField] private bool _overrideOffset = false;

        /// <summary>
        /// Zero shows immediately on enter. Any negative value defers to TooltipView.Current.Delay,
        /// or to 0 when no view exists.
        /// </summary>
        [Tooltip("이 요소에서만 쓸 hover 지연(초)입니다. 음수(기본값)면 TooltipView의 값을 사용합니다.")]
        [SerializeField] private float _delay = -1f;

        [Tooltip("이 요소에서만 쓸 커서-툴팁 간격입니다. Override Offset이 켜져 있을 때만 적용됩니다.")]
        [SerializeField] private Vector2 _offset = new Vector2(12f, 12f);

        /// <summary>
        /// Has no effect when no text source is assigned.
        /// </summary>
        [Tooltip("체크하면 Text Source가 실제로 잘려 보일 때(… 표시)만 툴팁을 띄웁니다.")]
        [SerializeField] private bool _onlyWhenTruncated = false;

        /// <summary>
        /// Holds the token of the only pending show. A new enter cancels and replaces it.
        /// </summary>
        private CancellationTokenSource _cts;

        // 표시할 문구는 전부 트리거에서 직접 넣는다 (TextSource는 표시 중인 문자열).
        public override bool UseBaseLocale => true;

        private bool HasLocaleContent => !string.IsNullOrEmpty(_localeGroup) && !string.IsNullOrEmpty(_localeKey);
        /// <summary>
        /// Without any source the enter handler does nothing. A text source alone counts as content
        /// even if its text is empty at that moment.
        /// </summary>
        private bool HasContent => _textSource != null || !string.IsNullOrEmpty(_plainText) || HasLocaleContent;
        /// <summary>
        /// Null lets TooltipView fall back to its own _offset.
        /// </summary>
        private Vector2? Offset => _overrideOffset ? _offset : null;

        /// <summary>
        /// An assigned source with empty text yields an empty string, so Show skips plain text and
        /// goes to the locale key.
        /// </summary>
        private string ResolvePlainText() => _textSource != null ? _textSource.text : _plainText;

        /// <summary>
        /// Returns false only when a source is assigned, the truncated-only option is on and TMP
        /// reports the text as not truncated.
        /// </summary>
        private bool ToolTipShowing()
        {
            return _textSource == null || !_onlyWhenTruncated || _textSource.isTextTruncated;
        }

        private float ResolveDelay() => _delay >= 0f ? _delay : (TooltipView.Current != null ? TooltipView.Current.Delay : 0f);

        #region IPointerEnterHandler

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Inactive triggers ignore hover entirely, so no delay is started.
            if (!IsActivate || !HasContent) return;
            ShowAsync().Forget();
        }

        #endregion

        #region IPointerExitHandler

        /// <summary>
        /// Exit cancels a pending delay as well as hiding an already shown tooltip.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) => Hide();

        #endregion

        protected override void OnDisableImpl() => Hide();

        /// <summary>
        /// Cancel runs first so that re-entering before the previous delay ends restarts the wait.
        /// The delay uses unscaled time, so tooltips still appear when Time.timeScale is 0.
        /// </summary>
        private async UniTaskVoid ShowAsync()
        {
            Cancel();

            var cts = new CancellationTokenSource();
            _cts = cts;

            try
            {
                float delay = ResolveDelay();
                if (delay > 0f)
                    await UniTask.Delay(System.TimeSpan.FromSeconds(delay), DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, cts.Token);

                // Activation is checked again because the element may have been deactivated during
                // the wait.
                if (cts.IsCancellationRequested || !IsActivate) return;
                // Uses the cursor position at the moment the delay ends, not where the pointer
                // entered.
                Show(Input.mousePosition);
            }
            catch (System.OperationCanceledException)
            {
                // Hide가 지연 중에 취소 — 표시하지 않음
            }
            finally
            {
                // Dispose only when _cts still refers to this run. If Cancel or a newer ShowAsync
                // replaced it, the source was already disposed or belongs to the other run.
                if (ReferenceEquals(_cts, cts))
                {
                    cts.Dispose();
                    _cts = null;
                }
            }
        }

        private void Show(Vector2 screenPosition)
        {
            var view = TooltipView.Current;
            if (view == null) return;

            // The truncation check happens at show time, so text that changed during the delay is
            // judged as it is now.
            if (!ToolTipShowing()) return;

            string text = ResolvePlainText();
            if (!string.IsNullOrEmpty(text))
            {
                view.ShowPlain(this, text, screenPosition, Offset);
                return;
            }

            if (HasLocaleContent)
                view.ShowLocale(this, _localeGroup, _localeKey, screenPosition, Offset);
        }

        /// <summary>
        /// Passing this as owner makes the view ignore the hide when another trigger has already
        /// taken over the tooltip.
        /// </summary>
        private void Hide()
        {
            Cancel();

            var view = TooltipView.Current;
            if (view != null) view.Hide(this);
        }

        private void Cancel()
        {
            if (_cts == null) return;
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }

        protected override bool BindImpl(IViewModel viewModel) => false;
        protected override void UnbindImpl(IViewModel viewModel) { }
    }
}
