using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// 스크롤 가능할 때만 ScrollRect를 켜 둔다.
    ///
    /// 1) 콘텐츠가 뷰포트보다 크면 ScrollRect를 켠다.
    /// 2) 스크롤할 필요가 없으면 스크롤바 표시 변화가 멎은 뒤
    ///    움직임을 멈추고 ScrollRect를 끈다.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ScrollRect))]
    public class TalmeroScrollController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("콘텐츠가 뷰포트보다 이 값(px) 이상 커야 '스크롤 가능'으로 판정한다. 미세 오차로 깜빡이는 것 방지.")]
        private float _threshold = 1f;
        [SerializeField]
        private ScrollRect _scroll;

        /// <summary>
        /// Number of consecutive frames with the scrollbars settled before the ScrollRect is turned
        /// off.
        /// </summary>
        private const int SettleFrames = 2;
        private int _settle;

        private void Reset()
        {
            _scroll = GetComponent<ScrollRect>();
        }

        private void OnValidate()
        {
            if (_scroll == null)
                _scroll = GetComponent<ScrollRect>();
        }

        private void OnEnable()
        {
            _settle = 0;
        }

        /// <summary>
        /// Runs in LateUpdate so the frame's layout has already produced this frame's content and
        /// viewport sizes.
        /// </summary>
        private void LateUpdate()
        {
            if (_scroll == null || _scroll.content == null)
                return;

            // 스크롤 가능하면 매 프레임 켜 둔다
            if (IsScrollable())
            {
                _settle = 0;
                if (!_scroll.enabled)
                    _scroll.enabled = true;
                return;
            }

            // 불가능한데 아직 켜져 있으면
            // 스크롤바가 보였다 안 보였다 하는 변화가 멎을 때까지 기다렸다가
            // 한 번만 끄고 끝낸다.
            if (!_scroll.enabled)
                return;

            // Auto-hiding scrollbars may still be switching on or off; the ScrollRect is turned
            // off only after they have stayed hidden for SettleFrames frames in a row.
            if (ScrollbarsSettled())
            {
                if (++_settle >= SettleFrames)
                {
                    // StopMovement clears any leftover velocity so the content does not drift
                    // again when the ScrollRect is re-enabled.
                    _scroll.StopMovement();
                    _scroll.enabled = false;
                }
            }
            else
            {
                _settle = 0;
            }
        }

        /// <summary>내용물이 바뀐 직후 한 번 불러준다.</summary>
        public void Refresh()
        {
            if (_scroll == null || _scroll.content == null)
                return;

            // Forces the layout rebuild now so IsScrollable sees the new content size this frame
            // instead of after the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scroll.content);
            _settle = 0;

            // This only turns scrolling on; turning it off is left to the settling logic in
            // LateUpdate.
            if (!_scroll.enabled && IsScrollable())
                _scroll.enabled = true;
        }

        private bool IsScrollable()
        {
            // Without a viewport, the ScrollRect's own rect serves as the visible area.
            RectTransform viewport = _scroll.viewport != null
                ? _scroll.viewport
                : (RectTransform)_scroll.transform;

            Vector2 content = _scroll.content.rect.size;
            Vector2 view    = viewport.rect.size;

            // With a 300 px viewport and a threshold of 1, content of 300.5 px is not scrollable
            // but 301.5 px is.
            bool scrollableX = _scroll.horizontal && content.x > view.x + _threshold;
            bool scrollableY = _scroll.vertical  && content.y > view.y + _threshold;
            return scrollableX || scrollableY;
        }

        /// <summary>
        /// 두 스크롤바가 모두 숨겨졌는가 (없거나 항상 표시되는 바는 제외).
        /// </summary>
        private bool ScrollbarsSettled()
        {
            return IsBarSettled(_scroll.verticalScrollbar,   _scroll.verticalScrollbarVisibility)
                && IsBarSettled(_scroll.horizontalScrollbar, _scroll.horizontalScrollbarVisibility);
        }

        private static bool IsBarSettled(Scrollbar bar,
                                         ScrollRect.ScrollbarVisibility visibility)
        {
            if (bar == null)
                return true;

            if (visibility == ScrollRect.ScrollbarVisibility.Permanent)
                return true; // 항상 보이는 바는 기다릴 필요 없음

            return !bar.gameObject.activeSelf;
        }
    }
}
