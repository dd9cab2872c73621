/*
 * Virtualized vertical list for a TalmeroScrollVM. It sizes the content to fit every item at one
 * fixed height, but keeps views only for items in or near the viewport, taken from and returned to
 * a pool. Scrolling, resizing and enabling recompute the visible index window in RefreshWindow,
 * which releases views that left the window and binds pooled views to newly covered items. Any
 * list change other than ItemChanged releases all views and rebuilds, and Clear also scrolls to
 * the top. The content is anchored to the top with a top pivot, so a positive anchoredPosition.y
 * is the scroll offset and items sit at negative y.
 */
using System.Collections.Generic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    public class TalmeroRecycleScrollView : TalmeroView
    {
        [SerializeField] protected ScrollRect _scroll;
        [SerializeField] protected TalmeroScrollItemView _baseItem;
        [SerializeField] protected RectTransform _contentRoot;

        [Header("Layout (fixed item height)")]
        [Tooltip("0 이하면 _baseItem의 RectTransform 높이를 사용")]
        [SerializeField] protected float _itemHeight;
        [SerializeField] protected float _spacing;
        [SerializeField] protected float _paddingTop;
        [SerializeField] protected float _paddingBottom;
        [Tooltip("가시 범위 위아래로 추가 유지할 아이템 수")]
        [SerializeField] protected int _bufferCount = 2;

        protected TalmeroScrollVM _vm;

        /// <summary>
        /// Maps an item index to the view bound to it. Only indices inside the current window have
        /// entries.
        /// </summary>
        private readonly Dictionary<int, TalmeroScrollItemView> _activeViews = new Dictionary<int, TalmeroScrollItemView>();
        /// <summary>
        /// Hidden, unbound views ready for reuse. Views are not destroyed by this class.
        /// </summary>
        private readonly Stack<TalmeroScrollItemView> _pool = new Stack<TalmeroScrollItemView>();
        /// <summary>
        /// Reused list of indices to release, because the dictionary cannot be modified while it is
        /// being enumerated.
        /// </summary>
        private readonly List<int> _releaseBuffer = new List<int>();
        private float _resolvedItemHeight = 1f;
        /// <summary>
        /// A value of -1 means no window has been computed. ReleaseAllViews resets both, so the
        /// next refresh cannot skip.
        /// </summary>
        private int _firstIndex = -1;
        private int _lastIndex = -1;

        public ScrollRect UnityScrollRect => _scroll;

        /// <summary>
        /// Distance from one item's top to the next. For example, height 100 and spacing 10 give
        /// 110.
        /// </summary>
        private float Step => _resolvedItemHeight + _spacing;
        private int ItemCount => _vm != null ? _vm.itemList.Count : 0;

        protected override void OnValidate()
        {
            base.OnValidate();
            if (_scroll == null) _scroll = GetComponentInChildren<ScrollRect>();
            if (_scroll != null && _contentRoot == null) _contentRoot = _scroll.content;
        }

        protected override void InitializeComponentImpl()
        {
            // The template stays hidden and is only cloned.
            _baseItem.gameObject.SetActive(false);

            // Resolved only here, so later changes to _itemHeight or to the template's height are
            // not picked up. A result of zero or less is logged and replaced with 1.
            _resolvedItemHeight = _itemHeight > 0f ? _itemHeight : ((RectTransform)_baseItem.transform).rect.height;
            if (_resolvedItemHeight <= 0f)
            {
                TalmeroDebug.LogError("[" + GetType().Name + "] item height <= 0 — _itemHeight를 지정하거나 _baseItem 높이를 확인하세요", this);
                _resolvedItemHeight = 1f;
            }

            // Top-stretch anchors and a top pivot make anchoredPosition.y the scroll offset and
            // let items be placed downward from the top.
            _contentRoot.anchorMin = new Vector2(0f, 1f);
            _contentRoot.anchorMax = new Vector2(1f, 1f);
            _contentRoot.pivot = new Vector2(0.5f, 1f);

            // This is only a warning: the component keeps running with these layout components
            // present.
            if (_contentRoot.GetComponent<LayoutGroup>() != null || _contentRoot.GetComponent<ContentSizeFitter>() != null)
                TalmeroDebug.LogWarning("[" + GetType().Name + "] content의 LayoutGroup/ContentSizeFitter는 수동 배치와 충돌합니다 — 제거하세요", this);

            // Added once here. Scroll events then drive RefreshWindow.
            _scroll.onValueChanged.AddListener(OnScrollValueChanged);
        }

        #region Binding

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroScrollVM vm)
            {
                _vm = vm;
                // Removing before adding keeps a single subscription if the same view model is
                // bound again. No views are built here; InitializeViewImpl or OnEnableImpl does
                // that.
                _vm.itemList.CollectionChanged -= OnItemListChanged;
                _vm.itemList.CollectionChanged += OnItemListChanged;
                return true;
            }
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_vm == viewModel)
            {
                _vm.itemList.CollectionChanged -= OnItemListChanged;
                _vm = null;
                // After unbinding, the views go back to the pool and the content shrinks to the
                // padding height.
                ReleaseAllViews();
                UpdateContentSize();
            }
        }

        #endregion

        #region Life Cycle

        protected override void InitializeViewImpl()
        {
            RebuildAll();
        }

        protected override void OnEnableImpl()
        {
            if (_vm != null) RebuildAll();
        }

        private void OnRectTransformDimensionsChange()
        {
            if (_vm != null && _scroll != null && isActiveAndEnabled)
                RefreshWindow(force: false);
        }

        #endregion

        #region Scroll

        private void OnScrollValueChanged(Vector2 _)
        {
            RefreshWindow(force: false);
        }

        private void OnItemListChanged(object sender, CollectionChangedEventArgs<TalmeroScrollItemVM> e)
        {
            // ItemChanged leaves the views as they are. Every other action rebuilds the whole
            // window.
            if (e.Action == CollectionChangeType.ItemChanged) return;
            if (e.Action == CollectionChangeType.Clear) ScrollToTop();
            RebuildAll();
        }

        public void ScrollToTop()
        {
            var pos = _contentRoot.anchoredPosition;
            pos.y = 0f;
            _contentRoot.anchoredPosition = pos;
        }

        public void ScrollToIndex(int index)
        {
            if (_vm == null || ItemCount == 0) return;
            // Out-of-range indices are clamped to the first or last item.
            index = Mathf.Clamp(index, 0, ItemCount - 1);

            var maxOffset = Mathf.Max(0f, _contentRoot.rect.height - ViewportHeight());
            var pos = _contentRoot.anchoredPosition;
            // Puts the item's top at the viewport top, clamped so the content cannot scroll past
            // its end. For example, padding 20, Step 110 and index 3 give 350, or less if content
            // height minus viewport height is smaller.
            pos.y = Mathf.Clamp(_paddingTop + index * Step, 0f, maxOffset);
            _contentRoot.anchoredPosition = pos;
            RefreshWindow(force: false);
        }

        public void ScrollToItem(TalmeroScrollItemVM item)
        {
            if (_vm == null) return;
            var index = _vm.GetItemIndex(item);
            if (index >= 0) ScrollToIndex(index);
        }

        private float ViewportHeight()
        {
            // Falls back to the ScrollRect's own rect when no viewport is assigned.
            var viewport = _scroll.viewport != null ? _scroll.viewport : (RectTransform)_scroll.transform;
            return viewport.rect.height;
        }

        #endregion

        #region Rebuild

        private void RebuildAll()
        {
            // The order matters. Size is set first so the clamp sees the new height, and force:
            // true rebuilds the cleared views even if the window indices are unchanged.
            ReleaseAllViews();
            UpdateContentSize();
            ClampScrollOffset();
            RefreshWindow(force: true);
        }

        private void ClampScrollOffset()
        {
            var maxOffset = Mathf.Max(0f, _contentRoot.rect.height - ViewportHeight());
            var pos = _contentRoot.anchoredPosition;
            var clampedY = Mathf.Clamp(pos.y, 0f, maxOffset);
            // Skips the write when the offset is already in range.
            if (Mathf.Approximately(clampedY, pos.y)) return;
            pos.y = clampedY;
            _contentRoot.anchoredPosition = pos;
        }

        private void UpdateContentSize()
        {
            var count = ItemCount;
            var height = _paddingTop + _paddingBottom;
            if (count > 0)
                height += count * _resolvedItemHeight + (count - 1) * _spacing;

            var size = _contentRoot.sizeDelta;
            size.y = height;
            _contentRoot.sizeDelta = size;
        }

        private void RefreshWindow(bool force)
        {
            if (_vm == null) return;

            var count = ItemCount;
            // With no items, first 0 and last -1 make the bind loop run zero times while every
            // active view is still released.
            int first = 0, last = -1;

            if (count > 0)
            {
                // A negative offset from overscroll at the top counts as 0.
                var offset = Mathf.Max(0f, _contentRoot.anchoredPosition.y);
                var viewport = ViewportHeight();
                // For example, offset 500, padding 20, Step 110, viewport 300 and buffer 2 give
                // first = floor(480/110) - 2 = 2 and last = floor(780/110) + 2 = 9, both clamped
                // to 0..count-1.
                first = Mathf.Clamp(Mathf.FloorToInt((offset - _paddingTop) / Step) - _bufferCount, 0, count - 1);
                last = Mathf.Clamp(Mathf.FloorToInt((offset - _paddingTop + viewport) / Step) + _bufferCount, 0, count - 1);
            }

            // An unforced call with an unchanged window does nothing, which keeps frequent scroll
            // events cheap.
            if (!force && first == _firstIndex && last == _lastIndex) return;
            _firstIndex = first;
            _lastIndex = last;

            _releaseBuffer.Clear();
            foreach (var kv in _activeViews)
            {
                if (kv.Key < first || kv.Key > last) _releaseBuffer.Add(kv.Key);
            }
            // Released views go back to the pool before new ones are acquired, so they can be
            // reused in the same pass.
            foreach (var index in _releaseBuffer) ReleaseView(index);

            for (var i = first; i <= last; i++)
            {
                // Views already bound to an index stay as they are. Only new indices are
                // positioned and bound.
                if (_activeViews.ContainsKey(i)) continue;
                var view = AcquireView();
                PositionView(view, i);
                view.Bind(_vm.itemList[i]);
                _activeViews.Add(i, view);
            }
        }

        private TalmeroScrollItemView AcquireView()
        {
            // A new view is cloned from the template under the content root only when the pool is
            // empty.
            var view = _pool.Count > 0 ? _pool.Pop() : Instantiate(_baseItem, _contentRoot);
            view.gameObject.SetActive(true);
            return view;
        }

        private void ReleaseView(int index)
        {
            if (!_activeViews.TryGetValue(index, out var view)) return;
            _activeViews.Remove(index);
            // Unbinding before pooling means a pooled view holds no view model.
            view.UnbindAll();
            view.gameObject.SetActive(false);
            _pool.Push(view);
        }

        private void ReleaseAllViews()
        {
            foreach (var kv in _activeViews)
            {
                kv.Value.UnbindAll();
                kv.Value.gameObject.SetActive(false);
                _pool.Push(kv.Value);
            }
            _activeViews.Clear();
            _firstIndex = -1;
            _lastIndex = -1;
        }

        private void PositionView(TalmeroScrollItemView view, int index)
        {
            var rt = (RectTransform)view.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // A zero width delta with stretched anchors makes the item exactly as wide as the
            // content.
            rt.sizeDelta = new Vector2(0f, _resolvedItemHeight);
            // For example, padding 20 and Step 110 put index 3 at y = -350.
            rt.anchoredPosition = new Vector2(0f, -(_paddingTop + index * Step));
        }

        #endregion
    }
}
