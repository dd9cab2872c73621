/*
 * Tracks which teeth or attachments the user has picked in one scene and mirrors that choice into
 * the scene's per-mesh highlight states. A Begin call resolves a scene from a model ID, sets the
 * mode and registers key, button and move callbacks with the input layer. Those callbacks raycast,
 * map the hit render object back to a tooth ID or attachment, and route it through hover or click
 * handling. Click handling edits the selected lists, pushes Selected, Hover or Normal states to
 * the scene and raises SelectionChanged. ResetAndDeactivate ends the session, and starting one
 * mode while the other is active resets first.
 */
using System;
using System.Collections.Generic;
using Localization;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class ToothSelector : IDisposable
{
    ///=============================================================================
    public enum SelectMode
    {
        /// <summary>
        /// No session is running: locking, unlocking and clearing do nothing, and the scene is
        /// null, so every input callback returns early.
        /// </summary>
        None = 0,
        Tooth = 1,
        Attach = 2,
    }

    /// <summary>
    /// Used only to turn a model ID into the scene that a session works on.
    /// </summary>
    private readonly TreatmentViewManager _viewManager;

    ///=============================================================================
    /// 選択状態
    ///=============================================================================
    private SelectMode _mode = SelectMode.None;

    /// 選択中の歯
    private List<ToothId> _selectedToothIds = new List<ToothId>();

    /// 選択中のマグネット
    private List<ToothRenderData> _selectedAttachs = new List<ToothRenderData>();

    /// マウスが乗っている歯
    private ToothId _hoveredToothId;

    /// マウスが乗っているマグネット
    private ToothRenderData _hoveredAttachment;

    /// 処理のロックがかかっているかどうか
    private bool _isLocked;

    /// 対象シーン
    private ToothScene _scene;

    /// 複数選択が有効かどうか
    private bool _isMultiSelectEnabled;

    /// <summary>
    /// Follows left Shift down/up events; it drives range selection in tooth multi-select and
    /// additive adding through IsAdditiveKey.
    /// </summary>
    private bool _isShiftKey;

    /// <summary>
    /// Follows left Ctrl down/up events; in tooth multi-select a Ctrl click toggles a single tooth.
    /// </summary>
    private bool _isCtrlKey;

    /// 何もない場所をクリックした場合に選択解除するかどうか
    private bool _deselectOnEmptyClick = true;

    /// 選択済みをクリックした場合に選択解除するかどうか
    private bool _allowDeselect = true;

    /// 範囲選択の起点
    private ToothId _rangeStartToothId = ToothId.InvalidID;

    ///=============================================================================
    /// Event
    ///
    /// 選択状態が変わった場合
    ///=============================================================================
    public event Action<ToothSelector> SelectionChanged;

    /// <summary>
    /// Construction starts no session; a Begin call is needed before any input is handled.
    /// </summary>
    public ToothSelector(TreatmentViewManager viewManager)
    {
        _viewManager = viewManager;
    }

    public SelectMode Mode
    {
        get => _mode;
    }

    public IReadOnlyList<ToothId> SelectedTeeth => _selectedToothIds;

    public IReadOnlyList<ToothRenderData> SelectedAttachments => _selectedAttachs;

    public ToothScene CurrentModel
    {
        get => _scene;
    }

    /// <summary>
    /// When true, AddAttachment keeps the existing selection instead of replacing it.
    /// </summary>
    private bool IsAdditiveKey
    {
        get => _isMultiSelectEnabled && _isShiftKey;
    }

    /// <summary>
    /// When true, tooth clicks go through the range, toggle or single-select path instead of the
    /// add/remove path.
    /// </summary>
    private bool IsToothMultiSelect
    {
        get => _isMultiSelectEnabled && _mode == SelectMode.Tooth;
    }

    /// <summary>
    /// Bit mask for the scene raycast, built from the scene's single render layer.
    /// </summary>
    private int LayerMask
    {
        get
        {
            // With no scene, -1 sets every bit, so the mask would match any layer.
            if (_scene == null)
            {
                return -1;
            }

            // For example, RenderLayer 5 gives 1 << 5 = 32, so only objects on layer 5 are hit.
            return 1 << _scene.RenderLayer;
        }
    }

    /// <summary>
    /// Read on every click, so changing it during a session affects the next click.
    /// </summary>
    public void SetSelectionEnabled(bool isOn)
    {
        _isMultiSelectEnabled = isOn;
    }

    public void SetDeselectOnEmptyClick(bool isOn)
    {
        _deselectOnEmptyClick = isOn;
    }

    public void SetAllowDeselect(bool isOn)
    {
        _allowDeselect = isOn;
    }

    /// <summary>
    /// This setter and the two after it write the same flag as SetAllowDeselect.
    /// </summary>
    public void SetCanDeselect(bool isOn)
    {
        _allowDeselect = isOn;
    }

    public void SetCanDeselectAlt(bool isOn)
    {
        _allowDeselect = isOn;
    }

    public void SetCanDeselectTeeth(bool isOn)
    {
        _allowDeselect = isOn;
    }

    ///=============================================================================
    /// ロック
    ///=============================================================================
    public void LockInput()
    {
        // Locking and unlocking only take effect while a selection mode is active. Outside a
        // session input is blocked anyway, and the reset that ends a session clears the lock.
        if (_mode == SelectMode.None)
        {
            return;
        }

        _isLocked = true;
    }

    /// <summary>
    /// Each Alt variant forwards to LockInput unchanged.
    /// </summary>
    public void LockInputAlt()
    {
        LockInput();
    }

    public void LockInputAlt2()
    {
        LockInput();
    }

    public void LockInputAlt3()
    {
        LockInput();
    }

    public void UnlockInput()
    {
        if (_mode == SelectMode.None)
        {
            return;
        }

        _isLocked = false;
    }

    /// <summary>
    /// Each Alt variant forwards to UnlockInput unchanged.
    /// </summary>
    public void UnlockInputAlt()
    {
        UnlockInput();
    }

    public void UnlockInputAlt2()
    {
        UnlockInput();
    }

    public void UnlockInputAlt3()
    {
        UnlockInput();
    }

    /// <summary>
    /// After a reset the scene is null, so callbacks still registered with the input layer ignore
    /// every event.
    /// </summary>
    private bool IsInputBlocked()
    {
        return _scene == null || _isLocked;
    }

    ///=============================================================================
    /// 選択解除
    ///=============================================================================
    public void NotifyClearSelection()
    {
        ClearSelection(true);
    }

    /// <summary>
    /// Each Alt variant clears the selection and raises SelectionChanged if something was selected.
    /// </summary>
    public void NotifyClearSelectionAlt()
    {
        ClearSelection(true);
    }

    public void NotifyClearSelectionAlt2()
    {
        ClearSelection(true);
    }

    public void NotifyClearSelectionAlt3()
    {
        ClearSelection(true);
    }

    /// <summary>
    /// isGenerateFinished controls the event: the Add methods pass false because they are about to
    /// replace the selection and raise one event themselves.
    /// </summary>
    private void ClearSelection(bool isGenerateFinished)
    {
        if (_mode == SelectMode.None)
        {
            return;
        }

        if (_scene != null)
        {
            // Resets every highlight in the scene, hover included, which is why the hover fields
            // are cleared below.
            _scene.ResetSelectionStates();
        }

        // Counts are taken before clearing so the method can tell whether anything was actually
        // deselected.
        int attachCount = _selectedAttachs.Count;
        int toothCount = _selectedToothIds.Count;

        _selectedAttachs.Clear();
        _selectedToothIds.Clear();

        ClearRangeStart();

        _hoveredAttachment = null;
        _hoveredToothId = ToothId.InvalidID;

        // Only the list of the active mode counts; for example, Tooth mode with zero selected
        // teeth raises no event.
        bool toothChanged = _mode == SelectMode.Tooth && toothCount > 0;
        bool attachChanged = _mode == SelectMode.Attach && attachCount > 0;

        if ((toothChanged || attachChanged) && isGenerateFinished)
        {
            SelectionChanged?.Invoke(this);
        }
    }

    private void ClearRangeStart()
    {
        _rangeStartToothId = ToothId.InvalidID;
    }

    /// ==============================================================================
    /// リセット
    /// ==============================================================================
    public void ResetAndDeactivate()
    {
        // Each public variant passes a different input handler name to the private overload.
        ResetAndDeactivate(EncodedStrings.GetString80());
    }

    public void ResetAndDeactivateAlt()
    {
        ResetAndDeactivate(EncodedStrings.GetString81());
    }

    public void ResetAndDeactivateAlt2()
    {
        ResetAndDeactivate(EncodedStrings.GetString89());
    }

    public void ResetAndDeactivateAlt3()
    {
        ResetAndDeactivate(EncodedStrings.GetString90());
    }

    /// <summary>
    /// NotifyClearSelection must run while _mode is still set, since ClearSelection does nothing in
    /// None mode; this way subscribers get a final change event before the session ends.
    /// </summary>
    private void ResetAndDeactivate(string inputHandlerName)
    {
        NotifyClearSelection();

        TalmeroInput.DeactivateInputHandler(inputHandlerName);

        _selectedToothIds.Clear();
        _selectedAttachs.Clear();

        if (_scene != null)
        {
            _scene.ResetSelectionStates();
        }

        _scene = null;
        _hoveredToothId = default(ToothId);
        _hoveredAttachment = null;
        _isLocked = false;
        _mode = SelectMode.None;

        // Key releases arriving after the reset are dropped because the scene is null, so held
        // modifiers are cleared here instead.
        _isShiftKey = false;
        _isCtrlKey = false;

        ClearRangeStart();
    }

    /// <summary>
    /// The reset runs before the event is cleared, so existing subscribers still receive the last
    /// SelectionChanged.
    /// </summary>
    public void Dispose()
    {
        ResetAndDeactivate();
        SelectionChanged = null;
    }

    ///=============================================================================
    /// 歯の選択
    ///=============================================================================
    public void BeginToothSelect(int modelID)
    {
        // The last two arguments are the same name, used both to register the callbacks and to
        // activate the handler.
        BeginToothSelect(modelID,
            EncodedStrings.GetString82(),
            EncodedStrings.GetString83(),
            EncodedStrings.GetString80(),
            EncodedStrings.GetString80());
    }

    public void BeginToothSelectAlt(int modelID)
    {
        BeginToothSelect(modelID,
            EncodedStrings.GetString85(),
            EncodedStrings.GetString86(),
            EncodedStrings.GetString87(),
            EncodedStrings.GetString88());
    }

    /// <summary>
    /// Checks run in this order: an Attach session is reset, then the scene is looked up, then a
    /// running Tooth session is rejected. A failed lookup after an Attach reset therefore leaves
    /// the selector in None mode.
    /// </summary>
    private void BeginToothSelect(int modelID, string notFoundFormat, string alreadySelectingMessage, string inputActionName, string activateName)
    {
        if (_mode == SelectMode.Attach)
        {
            ResetAndDeactivate();
        }

        var scene = _viewManager.GetSlotOrNull(modelID);
        if (scene == null)
        {
            // notFoundFormat is a format string that receives modelID as its only argument.
            TalmeroDebug.LogError(string.Format(notFoundFormat, modelID));
            return;
        }

        // A second Begin while selecting teeth only logs; the running session keeps its scene and
        // selection.
        if (_mode == SelectMode.Tooth)
        {
            TalmeroDebug.LogError(alreadySelectingMessage);
            return;
        }

        // _mode is None here, since the Attach case was reset and the Tooth case has returned.
        _scene = scene;
        _selectedToothIds.Clear();

        ClearRangeStart();
        _mode = SelectMode.Tooth;

        // Callbacks are registered in the order key, button, an unused slot (null), move; the
        // handler is activated only afterwards.
        TalmeroInput.SetInputActions(inputActionName, OnChangeKey, OnToothMouseButton, null, OnToothMouseMove);

        TalmeroInput.ActivateInputHandler(activateName);
    }

    ///=============================================================================
    /// マグネットの選択
    ///=============================================================================
    public void BeginAttachSelect(int modelID)
    {
        // Mirrors BeginToothSelect, but with fixed message and handler names and attachment
        // callbacks.
        if (_mode == SelectMode.Tooth)
        {
            ResetAndDeactivate();
        }

        var scene = _viewManager.GetSlotOrNull(modelID);
        if (scene == null)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString82(), modelID));
            return;
        }

        // A second call while already in Attach mode logs and keeps the current session.
        if (_mode == SelectMode.Attach)
        {
            TalmeroDebug.LogError(EncodedStrings.GetString84());
            return;
        }

        _scene = scene;
        _selectedToothIds.Clear();

        _mode = SelectMode.Attach;

        TalmeroInput.SetInputActions(EncodedStrings.GetString80(), OnChangeKey, OnAttachMouseButton, null, OnAttachMouseMove);

        TalmeroInput.ActivateInputHandler(EncodedStrings.GetString80());
    }

    ///=============================================================================
    /// キー入力
    ///=============================================================================
    private void OnChangeKey(int key, TalmeroInputStatus status)
    {
        // Only Down and Up transitions change modifier state; any other status is ignored.
        if (IsInputBlocked())
        {
            return;
        }

        if (status != TalmeroInputStatus.Down && status != TalmeroInputStatus.Up)
        {
            return;
        }

        var isDown = status == TalmeroInputStatus.Down;

        // The raw key code is read as the enum; keys other than left Shift and left Ctrl have no
        // effect.
        var code = (ModelSelectFunctionKey)key;
        if (code == ModelSelectFunctionKey.LeftShift)
        {
            _isShiftKey = isDown;
            return;
        }

        // Outside tooth multi-select, Ctrl also flips deselect-on-empty-click: pressing sets it
        // false and releasing sets it true, overwriting any value given to
        // SetDeselectOnEmptyClick.
        if (code == ModelSelectFunctionKey.LeftCtrl)
        {
            _isCtrlKey = isDown;
            if (!IsToothMultiSelect)
            {
                _deselectOnEmptyClick = !isDown;
            }
        }
    }

    ///=============================================================================
    /// マウス入力（歯）
    ///=============================================================================
    private void OnToothMouseButton(int key, TalmeroInputStatus status, Vector2i position)
    {
        // Only the Down status acts, so button releases change nothing.
        if (IsInputBlocked())
        {
            return;
        }

        TalmeroHitInfo hitInfo = default;
        TalmeroViewHitInfo viewHitInfo = default;

        if (status == TalmeroInputStatus.Down)
        {
            // UIの上にマウスがある場合は切る
            if (TalmeroInput.IsMouseOverUI())
            {
                return;
            }

            // A hit from the view-layer raycast takes priority and the click is dropped without
            // touching the selection.
            if (TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
            {
                return;
            }

            // Only objects on the scene's render layer are tested.
            if (TalmeroPhysics.Raycast(out hitInfo, float.MaxValue, LayerMask))
            {
                // The hit object may not be a tooth; ProcessTooth treats an invalid ID like a
                // click on empty space.
                ToothId toothId = _scene.FindToothId(hitInfo.renderObject);
                ProcessTooth(toothId);
                return;
            }

            // Reached when nothing in the scene layer was hit.
            if (_deselectOnEmptyClick)
            {
                NotifyClearSelection();
            }
        }
    }

    private void OnToothMouseMove(Vector2i delta, Vector2i point)
    {
        if (IsInputBlocked())
        {
            return;
        }

        TalmeroHitInfo hitInfo = default;
        TalmeroViewHitInfo viewHitInfo = default;

        // A tooth is hovered only when the view raycast misses and the scene raycast hits; any
        // other case clears the hover.
        if (!TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false))
            && TalmeroPhysics.Raycast(out hitInfo, float.MaxValue, LayerMask))
        {
            ToothId toothId = _scene.FindToothId(hitInfo.renderObject);
            if (toothId.Invalid)
            {
                UnhoverTooth();
                return;
            }

            HoverTooth(toothId);
            return;
        }

        UnhoverTooth();
    }

    ///=============================================================================
    /// マウス入力（マグネット）
    ///=============================================================================
    private void OnAttachMouseButton(int key, TalmeroInputStatus status, Vector2i position)
    {
        if (IsInputBlocked())
        {
            return;
        }

        TalmeroHitInfo hitInfo = default;
        TalmeroViewHitInfo viewHitInfo = default;

        // Same flow as the tooth button handler, with the UI and view-layer checks combined into
        // one early return.
        if (status == TalmeroInputStatus.Down)
        {
            // UIの上にマウスがある場合は切る
            if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
            {
                return;
            }

            if (TalmeroPhysics.Raycast(out hitInfo, float.MaxValue, LayerMask))
            {
                ToothRenderData attachment = _scene.FindAttachmentByObject(hitInfo.renderObject);
                ProcessAttachment(attachment);
                return;
            }

            if (_deselectOnEmptyClick)
            {
                NotifyClearSelection();
            }
        }
    }

    private void OnAttachMouseMove(Vector2i delta, Vector2i point)
    {
        if (IsInputBlocked())
        {
            return;
        }

        TalmeroHitInfo hitInfo = default;
        TalmeroViewHitInfo viewHitInfo = default;

        if (!TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false))
            && TalmeroPhysics.Raycast(out hitInfo, float.MaxValue, LayerMask))
        {
            // A null result means the hit object is not an attachment, which counts as no hover.
            ToothRenderData attachment = _scene.FindAttachmentByObject(hitInfo.renderObject);
            if (attachment == null)
            {
                UnhoverAttachment();
                return;
            }

            HoverAttachment(attachment);
            return;
        }

        UnhoverAttachment();
    }

    ///=============================================================================
    /// マウスOver
    ///=============================================================================
    private void HoverTooth(ToothId toothId)
    {
        // Mouse moves arrive often, so re-hovering the same tooth returns early and does not
        // rewrite its state.
        if (_hoveredToothId == toothId)
        {
            return;
        }

        UnhoverTooth();
        _hoveredToothId = toothId;

        // A selected tooth keeps its Selected look under the cursor; only unselected teeth get the
        // Hover tint.
        MeshSelectState selectState = _selectedToothIds.Contains(_hoveredToothId) ? MeshSelectState.Selected : MeshSelectState.Hover;
        _scene.AssignToothState(_hoveredToothId, selectState);
    }

    private void UnhoverTooth()
    {
        if (_hoveredToothId.Invalid)
        {
            return;
        }

        // Restores the state the tooth has when not hovered: Selected if it is in the selection,
        // otherwise Normal.
        MeshSelectState selectState = _selectedToothIds.Contains(_hoveredToothId) ? MeshSelectState.Selected : MeshSelectState.Normal;
        _scene.AssignToothState(_hoveredToothId, selectState);

        _hoveredToothId = ToothId.InvalidID;
    }

    private void HoverAttachment(ToothRenderData attachment)
    {
        // Compared by reference, so only the very same object counts as already hovered.
        if (ReferenceEquals(_hoveredAttachment, attachment))
        {
            return;
        }

        UnhoverAttachment();
        _hoveredAttachment = attachment;

        MeshSelectState selectState = _selectedAttachs.Contains(_hoveredAttachment) ? MeshSelectState.Selected : MeshSelectState.Hover;
        _scene.SetAttachmentSelection(_hoveredAttachment, selectState);
    }

    private void UnhoverAttachment()
    {
        if (_hoveredAttachment == null)
        {
            return;
        }

        MeshSelectState selectState = _selectedAttachs.Contains(_hoveredAttachment) ? MeshSelectState.Selected : MeshSelectState.Normal;
        _scene.SetAttachmentSelection(_hoveredAttachment, selectState);

        _hoveredAttachment = null;
    }

    ///=============================================================================
    /// クリック処理
    ///=============================================================================
    private void ProcessTooth(ToothId toothId)
    {
        // An invalid ID is handled like a click on empty space.
        if (toothId.Invalid)
        {
            if (_deselectOnEmptyClick)
            {
                NotifyClearSelection();
            }
            return;
        }

        // In multi-select, Shift wins over Ctrl when both are held; _allowDeselect is not checked
        // on this path.
        if (IsToothMultiSelect)
        {
            if (_isShiftKey)
            {
                SelectToothRange(toothId);
                return;
            }
            if (_isCtrlKey)
            {
                ToggleTooth(toothId);
                return;
            }

            SelectSingleTooth(toothId);
            return;
        }

        // Outside multi-select, clicking an already selected tooth removes it, unless deselecting
        // is turned off.
        if (_selectedToothIds.Contains(toothId))
        {
            if (!_allowDeselect)
            {
                return;
            }

            _selectedToothIds.Remove(toothId);
            _scene.AssignToothState(toothId, MeshSelectState.Normal);

            SelectionChanged?.Invoke(this);
            return;
        }

        AddToothToSelection(toothId);
    }

    private void ProcessAttachment(ToothRenderData attachment)
    {
        if (attachment == null)
        {
            if (_deselectOnEmptyClick)
            {
                NotifyClearSelection();
            }
            return;
        }

        if (_selectedAttachs.Contains(attachment))
        {
            if (!_allowDeselect)
            {
                return;
            }

            _selectedAttachs.Remove(attachment);
            _scene.SetAttachmentSelection(attachment, MeshSelectState.Normal);

            SelectionChanged?.Invoke(this);
            return;
        }

        AddAttachment(attachment);
    }

    ///=============================================================================
    /// 選択追加
    ///=============================================================================
    public void AddToothToSelection(ToothId toothId)
    {
        // Public entry point; it does nothing outside Tooth mode and ignores teeth already
        // selected.
        if (_mode != SelectMode.Tooth)
        {
            return;
        }

        if (_selectedToothIds.Contains(toothId))
        {
            return;
        }

        // In multi-select the tooth is added through ToggleTooth, which also makes it the range
        // anchor.
        if (IsToothMultiSelect)
        {
            ToggleTooth(toothId);
            return;
        }

        if (!IsAdditiveKey)
        {
            // The old selection is cleared without an event so that the replacement raises just
            // one SelectionChanged.
            ClearSelection(false);
        }

        _selectedToothIds.Add(toothId);
        _scene.AssignToothState(toothId, MeshSelectState.Selected);

        SelectionChanged?.Invoke(this);
    }

    public void AddToothSelection(ToothId toothId)
    {
        AddToothToSelection(toothId);
    }

    public void AddAttachment(ToothRenderData attachment)
    {
        if (_mode != SelectMode.Attach)
        {
            return;
        }

        if (_selectedAttachs.Contains(attachment))
        {
            return;
        }

        // For example, with A selected, clicking B while multi-select is on and Shift is held
        // gives [A, B]; otherwise the result is [B].
        if (!IsAdditiveKey)
        {
            ClearSelection(false);
        }

        _selectedAttachs.Add(attachment);
        _scene.SetAttachmentSelection(attachment, MeshSelectState.Selected);

        SelectionChanged?.Invoke(this);
    }

    public void AddAttachmentSelection(ToothRenderData attachment)
    {
        AddAttachment(attachment);
    }

    ///=============================================================================
    /// 複数選択
    ///=============================================================================
    private void ToggleTooth(ToothId toothId)
    {
        // Works on a copy because SetSelection compares the new list against the current one.
        var toothIds = new List<ToothId>(_selectedToothIds);

        if (toothIds.Contains(toothId))
        {
            toothIds.Remove(toothId);
            // Removing the last tooth drops the range anchor; adding a tooth makes it the new
            // anchor.
            if (toothIds.Count == 0)
            {
                ClearRangeStart();
            }
        }
        else
        {
            toothIds.Add(toothId);
            _rangeStartToothId = toothId;
        }

        SetSelection(toothIds);
    }

    private void SelectSingleTooth(ToothId toothId)
    {
        // Clicking the only selected tooth again clears the selection, whatever _allowDeselect is
        // set to.
        if (_selectedToothIds.Count == 1 && _selectedToothIds[0] == toothId)
        {
            ClearRangeStart();
            SetSelection(new List<ToothId>());
            return;
        }

        _rangeStartToothId = toothId;

        var toothIds = new List<ToothId>();
        toothIds.Add(toothId);
        SetSelection(toothIds);
    }

    private void SelectToothRange(ToothId toothId)
    {
        // With no anchor, a Shift click acts as a single select, which also sets the anchor.
        if (_rangeStartToothId.Invalid)
        {
            SelectSingleTooth(toothId);
            return;
        }

        // The anchor is left unchanged, so repeated Shift clicks stretch the range from the same
        // starting tooth.
        SetSelection(CreateToothRangeIds(_rangeStartToothId, toothId));
    }

    /// <summary>
    /// Builds an inclusive range over the ordered permanent-tooth list, in either direction; teeth
    /// not present in the scene's step info are skipped.
    /// </summary>
    private List<ToothId> CreateToothRangeIds(ToothId start, ToothId end)
    {
        List<ToothId> result = new List<ToothId>();

        IReadOnlyList<ToothId> permanentToothIdOrderedList = ToothId.permanentToothIdOrderedList;

        int startIndex = FindIndex(permanentToothIdOrderedList, start);
        int endIndex = FindIndex(permanentToothIdOrderedList, end);

        // 永久歯以外はClickされたIDを入れるのみ。
        if (startIndex < 0 || endIndex < 0)
        {
            result.Add(end);
            return result;
        }

        // For example, start at index 5 and end at index 2 give indices 2 to 5, four teeth before
        // the scene filter.
        int min = Math.Min(startIndex, endIndex);
        int max = Math.Max(startIndex, endIndex);

        for (int i = min; i <= max; i++)
        {
            ToothId toothId = permanentToothIdOrderedList[i];

            if (IsValidOnScene(toothId))
            {
                result.Add(toothId);
            }
        }

        return result;
    }

    /// <summary>
    /// Linear search returning the first matching position, or -1 when the tooth is absent.
    /// </summary>
    private static int FindIndex(IReadOnlyList<ToothId> toothIds, ToothId targetToothId)
    {
        for (int i = 0; i < toothIds.Count; i++)
        {
            if (toothIds[i] == targetToothId)
            {
                return i;
            }
        }

        return -1;
    }

    private bool IsValidOnScene(ToothId toothId)
    {
        Dictionary<ToothId, TreatmentToothInfo> infoContainers = _scene?.stepInfo?.infoContainers;

        // Without step info, every tooth counts as present in the scene.
        if (infoContainers == null)
        {
            return true;
        }

        return infoContainers.ContainsKey(toothId);
    }

    /// <summary>
    /// Compares the new list with the current selection. Teeth that drop out go to Hover if under
    /// the cursor and to Normal otherwise, new teeth go to Selected, and teeth in both lists are
    /// not touched.
    /// </summary>
    private void SetSelection(List<ToothId> inputToothIds)
    {
        bool changed = false;

        foreach (var old in _selectedToothIds)
        {
            if (!inputToothIds.Contains(old))
            {
                changed = true;
                var state = old == _hoveredToothId ? MeshSelectState.Hover : MeshSelectState.Normal;
                _scene.AssignToothState(old, state);
            }
        }

        foreach (var input in inputToothIds)
        {
            if (!_selectedToothIds.Contains(input))
            {
                changed = true;
                _scene.AssignToothState(input, MeshSelectState.Selected);
            }
        }

        // The list is replaced only after both loops, since they read the old contents.
        _selectedToothIds.Clear();
        _selectedToothIds.AddRange(inputToothIds);

        // The event fires only if membership changed; for example, [A, B] replaced by [B, A]
        // raises none, though the stored order still changes.
        if (changed)
        {
            SelectionChanged?.Invoke(this);
        }
    }
}
