/*
 * Turns arrow-key presses into tooth edits and turns numeric-field changes into tooth move
 * commands for the active treatment step. A movement-settings view model has to be supplied first:
 * it provides the step sizes, and supplying it binds the change commands on its numeric fields.
 * Once that is done, ActivateToothInput can register the key callbacks. Key events first update
 * the Ctrl/Alt mode flags and the held-key and tick state shared by the handlers. An accepted
 * arrow press or repeat then goes to ApplyViewRelativeKeyEdit, which reads the session selection,
 * active step and camera. It hands off to TranslateSelectedTeeth or RotateSelectedTooth, and each
 * of those builds a TreatmentMoveCommand and fires it through CommandInvoker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

/// <summary>
/// 表示治疗方案牙齿编辑功能的类。
/// </summary>
public class ToothEditController
{
    /// <summary>
    /// Measured in Environment.TickCount milliseconds: once an arrow goes down, held repeats are
    /// ignored until 500 ms have passed.
    /// </summary>
    private const int RepeatDelayTicks = 500;
    /// <summary>
    /// Minimum gap between two repeat edits while held, which caps repeats at about 13 per second.
    /// </summary>
    private const int RepeatIntervalTicks = 75;
    private MovementSettingsViewModel movementSettings;
    /// <summary>
    /// Guards ActivateToothInput and the Deactivate methods so registration and deactivation each
    /// run once per toggle.
    /// </summary>
    private bool IsActive;
    private int cameraId;
    private bool rotateKeyHeld;
    private bool translateKeyHeld;
    /// <summary>
    /// The arrow key whose Down was last accepted; only Held events for this key repeat, and it is
    /// null when no arrow is being repeated.
    /// </summary>
    private TreatmentToothEditFunctionKey? heldFunctionKey;
    /// <summary>
    /// Tick of the accepted Down that starts the repeat delay.
    /// </summary>
    private int inputHandleTick;
    /// <summary>
    /// Tick of the most recent edit, used for the repeat interval.
    /// </summary>
    private int lastRepeatTick;
    /// <summary>
    /// Ordered as +X, -X, +Y, -Y, +Z, -Z, because GetParallelVector3d reads the axis from index / 2
    /// and the sign from index % 2.
    /// </summary>
    private static readonly Vector3d[] unitVec = { Vector3d.AxisX, Vector3d.AxisX * -1, Vector3d.AxisY, Vector3d.AxisY * -1, Vector3d.AxisZ, Vector3d.AxisZ * -1 };

    /// <summary>
    /// 设置移动设置视图模型。
    /// </summary>
    /// <param name="vm">移动设置视图模型</param>
    /// <exception cref="ArgumentNullException">vm 为 null 时抛出</exception>
    public void SetMovementSettings(MovementSettingsViewModel vm)
    {
        if (vm == null)
        {
            throw new ArgumentNullException(StringTable.GetString67());
        }
        // The reference comparison skips rebinding when the same view model is passed again; a new
        // one gets all its numeric change commands bound.
        if (this.movementSettings != vm)
        {
            movementSettings = vm;
            this.BindNumericVMsCommand();
        }
    }

    /// <summary>
    /// 设置移动设置视图模型。
    /// </summary>
    /// <param name="vm">移动设置视图模型</param>
    /// <exception cref="ArgumentNullException">vm 为 null 时抛出</exception>
    public void SetMovementSettingsSource(MovementSettingsViewModel vm)
    {
        if (vm == null)
        {
            throw new ArgumentNullException(StringTable.GetString24());
        }
        if (this.movementSettings != vm)
        {
            // Same store-and-bind as SetMovementSettings; only the exception's message argument
            // differs.
            movementSettings = vm;
            this.BindNumericVMsCommand();
        }
    }

    /// <summary>
    /// 设置移动设置视图模型。
    /// </summary>
    /// <param name="vm">移动设置视图模型</param>
    /// <exception cref="ArgumentNullException">vm 为 null 时抛出</exception>
    public void SetMovementSettingsTarget(MovementSettingsViewModel vm)
    {
        if (vm == null)
        {
            throw new ArgumentNullException(StringTable.GetString73());
        }
        if (this.movementSettings != vm)
        {
            // Same store-and-bind again, so any of the three setters leaves the controller ready
            // for ActivateToothInput.
            movementSettings = vm;
            this.BindNumericVMsCommand();
        }
    }

    /// <summary>
    /// 使命令按键功能生效
    /// </summary>
    /// <param name="cameraId">传递进来的3D视窗的相机ID：</param>
    public void ActivateToothInput(int cameraId)
    {
        // Without settings there are no step sizes to edit with, so activation does nothing.
        if (this.movementSettings == null)
        {
            return;
        }
        // A second call while already active returns early, so it neither re-registers nor changes
        // the stored camera id.
        if (this.IsActive)
        {
            return;
        }
        this.IsActive = true;
        // Read again on every edit, so the view axes follow the camera as it moves.
        this.cameraId = cameraId;

        //清除上次未释放的按键状态。
        this.ResetInputState();

        //注册输入事件
        TalmeroInput.SetInputActions(
            StringTable.GetString69(),
            delegate (int key, TalmeroInputStatus state)
            {
                this.OnKeysKeyItemChanged(key, state);
            },
            delegate (int key, TalmeroInputStatus state, Vector2i pos)
            {
                this.OnMouseEvent(key, state, pos);
            },
            null,
            delegate (Vector2i prePos, Vector2i pos)
            {
                this.OnDrag(prePos, pos);
            }
        );
        // Activates the handler under the same string-table name that SetInputActions registered
        // just above.
        TalmeroInput.ActivateInputHandler(StringTable.GetString69());
        TalmeroDebug.Log(StringTable.GetString76());
    }

    /// <summary>
    /// 使命令按键功能失效
    /// </summary>
    public void DeactivateToothInput()
    {
        if (this.movementSettings == null)
        {
            return;
        }
        if (!this.IsActive)
        {
            return;
        }
        // Clearing the flags means the next activation starts with neither mode chosen and no
        // arrow repeating.
        this.IsActive = false;
        this.ResetInputState();
        TalmeroInput.DeactivateInputHandler(StringTable.GetString69());
        TalmeroDebug.Log(StringTable.GetString70());
    }

    /// <summary>
    /// 使命令按键功能失效
    /// </summary>
    public void DeactivateToothInputAlt()
    {
        if (this.movementSettings == null)
        {
            return;
        }
        if (!this.IsActive)
        {
            return;
        }
        this.IsActive = false;
        this.ResetInputState();
        // Same as DeactivateToothInput, except the handler name and log text come from different
        // string-table entries.
        TalmeroInput.DeactivateInputHandler(StringTable.GetString74());
        TalmeroDebug.Log(StringTable.GetString75());
    }

    /// <summary>
    /// 使命令按键功能失效
    /// </summary>
    public void DeactivateToothInputSecondary()
    {
        if (this.movementSettings == null)
        {
            return;
        }
        if (!this.IsActive)
        {
            return;
        }
        this.IsActive = false;
        this.ResetInputState();
        // Same again with a third pair of string-table entries.
        TalmeroInput.DeactivateInputHandler(StringTable.GetString77());
        TalmeroDebug.Log(StringTable.GetString78());
    }

    /// <summary>
    /// 清除输入状态标志
    /// </summary>
    private void ResetInputState()
    {
        rotateKeyHeld = false;
        translateKeyHeld = false;
        heldFunctionKey = null;
    }

    private void OnKeysKeyItemChanged(int key, TalmeroInputStatus state)
    {
        // The raw input code is cast straight to the enum; codes with no matching case fall
        // through the switch and are ignored.
        TreatmentToothEditFunctionKey functionKey = (TreatmentToothEditFunctionKey)key;
        switch (functionKey)
        {
            case TreatmentToothEditFunctionKey.LeftCtrl:
                // Only Down and Up change the rotate mode flag; Held events for Ctrl leave it as
                // it is.
                if (state == TalmeroInputStatus.Down)
                {
                    this.rotateKeyHeld = true;
                }
                else if (state == TalmeroInputStatus.Up)
                {
                    this.rotateKeyHeld = false;
                }
                break;
            case TreatmentToothEditFunctionKey.LeftAlt:
                // Alt sets the translate mode flag in the same Down/Up way.
                if (state == TalmeroInputStatus.Down)
                {
                    this.translateKeyHeld = true;
                }
                else if (state == TalmeroInputStatus.Up)
                {
                    this.translateKeyHeld = false;
                }
                break;
            case TreatmentToothEditFunctionKey.UpArrow:
            case TreatmentToothEditFunctionKey.DownArrow:
            case TreatmentToothEditFunctionKey.LeftArrow:
            case TreatmentToothEditFunctionKey.RightArrow:
                // Because functionKey is typed as the enum, this call resolves to the typed
                // overload, not back to this method.
                OnKeysKeyItemChanged(functionKey, state);
                break;
        }
    }

    /// <summary>
    /// 按下、按住或松开键盘时处理键盘编辑事件。
    /// </summary>
    /// <param name="functionKey">功能键</param>
    /// <param name="state">输入状态</param>
    private void OnKeysKeyItemChanged(TreatmentToothEditFunctionKey functionKey, TalmeroInputStatus state)
    {
        // Up is handled before the mode check, so releasing the repeating arrow always clears it,
        // even with no modifier held.
        if (state == TalmeroInputStatus.Up)
        {
            if (this.heldFunctionKey == functionKey)//松开时如果键相等，则清除标志
            {
                this.heldFunctionKey = null;
            }
            return;
        }
        //两个模式键都未按下或都按下时，直接返回
        if (rotateKeyHeld == translateKeyHeld)
        {
            return;
        }
        // Subtracting TickCount values in C#'s default unchecked context still gives the right gap
        // when the counter wraps.
        var nowTick = Environment.TickCount;
        //键按下时
        if (state == TalmeroInputStatus.Down)
        {
            // A fresh Down makes this the repeating key, restarts both timers and edits once
            // straight away.
            heldFunctionKey = functionKey;
            inputHandleTick = nowTick;
            lastRepeatTick = nowTick;
            ApplyViewRelativeKeyEdit(functionKey);
        }
        else if (state == TalmeroInputStatus.Held)
        {
            // Example: Down at t=1000 edits; Held at 1400 is skipped; at 1500 both gaps are at
            // least their limits, so it edits; 1550 is skipped; 1575 edits.
            if (this.heldFunctionKey != functionKey) return;
            //是否需要做屏蔽处理
            //1、按下后未超过500ms时不处理按住的重复输入
            if (nowTick - inputHandleTick < RepeatDelayTicks) return;
            //2、两次处理的间隔小于75ms时不处理。目的是按住时可以匀速持续编辑
            if (nowTick - lastRepeatTick < RepeatIntervalTicks) return;
            lastRepeatTick = nowTick;
            ApplyViewRelativeKeyEdit(functionKey);
        }
    }

    /// <summary>
    /// 视图内的鼠标和触控输入事件
    /// </summary>
    /// <param name="key">按键</param>
    /// <param name="state">输入状态</param>
    /// <param name="pos">鼠标或触点的坐标</param>
    private void OnMouseEvent(int key, TalmeroInputStatus state, Vector2i pos)
    {
    }

    /// <summary>
    /// 视图内的拖动事件
    /// </summary>
    /// <param name="prePos">偏移前的鼠标或触点的坐标</param>
    /// <param name="pos">偏移后的鼠标或触点的坐标</param>
    private void OnDrag(Vector2i prePos, Vector2i pos)
    {
    }

    /// <summary>
    /// 执行以整体坐标系中“当前摄像头的前进方向、上方方向、向右方向”为依据的按键编辑指令
    /// </summary>
    /// <param name="functionKey">功能键</param>
    private void ApplyViewRelativeKeyEdit(TreatmentToothEditFunctionKey functionKey)
    {
        // Edits apply only to the first session returned by the manager.
        OrthoSession session = SingletonBase<OrthoSessionManager>.Instance.GetFirst();
        if (session == null) return;
        ToothSelector selector = session.Display;
        // Edits apply only in per-tooth selection mode with at least one tooth selected.
        if (selector.Mode != ToothSelector.SelectMode.Tooth) return; //【只处理选中模式下的编辑】
        IReadOnlyList<ToothId> toothIdList = selector.SelectedTeeth;
        if (toothIdList.Count == 0) return; //【无编辑对象，直接返回】

        // The edit goes into the currently active row of the plan list; a missing view model or
        // row stops it.
        TreatmentStepViewModel activeStep = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>()?.GetActiveRow();
        if (activeStep == null) return;

        ITalmeroCamera camera = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(cameraId);
        if (camera == null) return;
        Vector3d axisZ = camera.Forward.Normalized; //相机的前方向
        Vector3d axisY = camera.Up.Normalized; //相机的上方向
        // The third axis is perpendicular to the forward and up axes and is used as the horizontal
        // direction for Left and Right.
        Vector3d axisX = Vector3d.Cross(ref axisZ, ref axisY).Normalized; //相机的右方向

        // The mode gate before this call lets only one flag be set here, so checking translate
        // first does not hide rotation.
        if (translateKeyHeld) //处理平移
        {
            Vector3d selectedDir;
            switch (functionKey)
            {
                case TreatmentToothEditFunctionKey.RightArrow:
                    selectedDir = axisX;
                    break;
                case TreatmentToothEditFunctionKey.DownArrow:
                    selectedDir = axisY * -1;
                    break;
                case TreatmentToothEditFunctionKey.UpArrow:
                    selectedDir = axisY;
                    break;
                // The default branch handles LeftArrow here, so its direction is -axisX.
                default:
                    selectedDir = axisX * -1;
                    break;
            }

            TranslateSelectedTeeth(activeStep.StepInfo, toothIdList, selectedDir);
        }
        else if (rotateKeyHeld) //处理单牙旋转
        {
            // Rotation applies only when exactly one tooth is selected, and only the RightArrow and LeftArrow
            // keys rotate.
            if (toothIdList.Count != 1) return;
            if (!(functionKey == TreatmentToothEditFunctionKey.LeftArrow || functionKey == TreatmentToothEditFunctionKey.RightArrow))
            {
                return;
            }

            // Rotation direction is plus or minus the view axis; RotateSelectedTooth then snaps it
            // to the nearest axis of the tooth.
            Vector3d selectedDir = functionKey == TreatmentToothEditFunctionKey.RightArrow ? axisZ : axisZ * -1;
            RotateSelectedTooth(activeStep.StepInfo, toothIdList[0], selectedDir);
        }
    }

    /// <summary>
    /// 按步长平移选中的牙
    /// </summary>
    /// <param name="stepInfo">当前步骤信息</param>
    /// <param name="toothIdList">选中的牙</param>
    /// <param name="worldDirection">整体坐标系中的移动方向</param>
    private void TranslateSelectedTeeth(TreatmentStepInfo stepInfo, IReadOnlyList<ToothId> toothIdList, Vector3d worldDirection)
    {
        // Translation distance per key press comes from ScaleNumeric.
        float stepSize = this.movementSettings.ScaleNumeric.ValueFloat;
        Vector3d? sharedDirection = null;
        // With several teeth, the direction snaps to the nearest world axis so all of them move
        // the same way. For example, (0.8, 0.6, 0) has its largest dot product with +X and becomes
        // +X. A single tooth instead snaps to its own current axes.
        if (toothIdList.Count > 1)
        {
            sharedDirection = GetParallelVector3d(worldDirection, unitVec, out var index, out var j);
        }

        List<ToothMoveInfo> moveInfos = new List<ToothMoveInfo>();
        foreach (var tNum in toothIdList)
        {
            // A selected tooth with no info in this step is skipped without error.
            if (stepInfo.infoContainers.TryGetValue(tNum, out var tInfo))
            {
                Vector3d snappedDirection;
                if (sharedDirection.HasValue)
                {
                    snappedDirection = sharedDirection.Value;
                }
                else
                {
                    snappedDirection = GetParallelVector3d(worldDirection, GetToothAxisDirections(tInfo), out var index, out var j);
                }
                var toothAxisInv = tInfo.toothAxis.Inverse;
                // The inverse toothAxis turns the snapped world direction into the tooth's local
                // frame, and the result is scaled by the step size.
                var localMove = toothAxisInv.MultiplyVector(ref snappedDirection) * stepSize;
                ToothMoveInfo moveInfo = new ToothMoveInfo();
                moveInfo.tNum = tNum;
                moveInfo.translation = localMove;
                moveInfos.Add(moveInfo);
            }
        }

        // If no selected tooth had step info, no command is issued.
        if (moveInfos.Count == 0) return;

        // Add mode means the offset is added to each tooth's current translation.
        TreatmentMoveCommand moveCommand = new TreatmentMoveCommand(TreatmentMoveType.Translation, TreatmentMoveMode.Add, moveInfos);
        // The command is not awaited, so the key handler returns before the move is applied.
        CommandInvoker.InvokeCommand(moveCommand).Forget();
    }

    /// <summary>
    /// 按步长绕牙轴旋转单颗牙
    /// </summary>
    /// <param name="stepInfo">当前步骤信息</param>
    /// <param name="toothId">选中的牙</param>
    /// <param name="worldDirection">整体坐标系中的方向</param>
    private void RotateSelectedTooth(TreatmentStepInfo stepInfo, ToothId toothId, Vector3d worldDirection)
    {
        if (stepInfo.infoContainers.TryGetValue(toothId, out var tInfo) == false) return;

        //窜动
        float stepSize = this.movementSettings.RatioNumeric.ValueFloat;

        // axisIndex is 0, 1 or 2 for the tooth's X, Y or Z axis, and sign is +1 or -1 depending on
        // which end is closer to the view axis.
        GetParallelVector3d(worldDirection, GetToothAxisDirections(tInfo), out var axisIndex, out var sign);

        //上面哪个轴进行了最近变换，要特别注意
        if (axisIndex != 1 && !toothId.IsLower)
        {
            sign = -sign;
        }

        Vector3d axisForRotAxis;
        // The chosen index selects a signed unit axis, which is passed to ComputeRotate together
        // with the tooth's toothAxis.
        switch (axisIndex)
        {
            case 2:
                axisForRotAxis = Vector3d.AxisZ;
                break;
            case 1:
                axisForRotAxis = Vector3d.AxisY;
                break;
            default:
                axisForRotAxis = Vector3d.AxisX;
                break;
        }
        Vector3d axisForRot = axisForRotAxis * sign;
        // The rotation center is looked up in the tooth's rotCenterDict under a key from the
        // string table.
        double rotationCenter = tInfo.rotCenterDict[StringTable.GetString72()];
        // ComputeRotate returns a full translation and rotation built from the current pose, which
        // is why the command below uses All and Set.
        var (pointValue, quaternionValue) = TreatmentTransformUtils.ComputeRotate(tInfo.toothAxis, tInfo.translation, tInfo.rotation, 0d, axisForRot, stepSize, rotationCenter);

        List<ToothMoveInfo> moveInfos = new List<ToothMoveInfo>();
        ToothMoveInfo moveInfo = new ToothMoveInfo();
        moveInfo.tNum = toothId;
        moveInfo.translation = pointValue;
        moveInfo.rotation = quaternionValue;
        moveInfos.Add(moveInfo);

        TreatmentMoveCommand moveCommand = new TreatmentMoveCommand(TreatmentMoveType.All, TreatmentMoveMode.Set, moveInfos);
        CommandInvoker.InvokeCommand(moveCommand).Forget();
    }

    //整体坐标系的向量转换为给定方向中最接近的向量
    private static Vector3d GetParallelVector3d(Vector3d worldDirection, Vector3d[] unitArr, out int xyz, out double pn)
    {
        //拿一个极小的浮点数做初始值
        double tmp_max = double.NegativeInfinity;
        // Ties keep the earlier index because the comparison is strict, and if every dot product
        // is NaN the method falls back to index 0.
        int max_indexer = 0;
        for (int i = 0; i < unitArr.Length; i++)
        {
            double value = Vector3d.Dot(ref worldDirection, ref unitArr[i]);
            if (value > tmp_max)
            {
                tmp_max = value;
                max_indexer = i;
            }
        }

        // For example, a best match at index 3 gives axis 1 (Y) and sign -1; this relies on the
        // array holding ±X, ±Y, ±Z pairs.
        xyz = max_indexer / 2;
        pn = max_indexer % 2 == 0 ? +1 : -1;
        return unitArr[max_indexer];
    }

    private static Vector3d[] GetToothAxisDirections(TreatmentToothInfo vm)
    {
        //牙齿当前姿态下的三个轴向
        var toothTransformFinal = TreatmentTransformUtils.GenerateTransform(vm) * vm.toothAxis;
        Vector3d axis = Vector3d.AxisX;
        var p3DAxisX = toothTransformFinal.MultiplyVector(ref axis).Normalized;
        axis = Vector3d.AxisY;
        var p3DAxisY = toothTransformFinal.MultiplyVector(ref axis).Normalized;
        axis = Vector3d.AxisZ;
        var p3DAxisZ = toothTransformFinal.MultiplyVector(ref axis).Normalized;
        // Uses the same ±X, ±Y, ±Z ordering as unitVec so GetParallelVector3d can decode the
        // index.
        return new Vector3d[] { p3DAxisX, p3DAxisX * -1, p3DAxisY, p3DAxisY * -1, p3DAxisZ, p3DAxisZ * -1 };
    }

    /// <summary>
    /// 设置各数值输入的变更命令。
    /// </summary>
    private void BindNumericVMsCommand()
    {
        // Each numeric gets a factory that is called with the field and its new and old values;
        // assigning it replaces any earlier factory on that field.
        this.movementSettings.ScaleNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(ScaleChangedCommand);
        this.movementSettings.RatioNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(RatioChangedCommand);
        this.movementSettings.TranslationXNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(TranslationXChangedCommand);
        this.movementSettings.TranslationYNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(TranslationYChangedCommand);
        this.movementSettings.TranslationZNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(TranslationZChangedCommand);
        this.movementSettings.RotationXNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(RotationXChangedCommand);
        this.movementSettings.RotationYNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(RotationYChangedCommand);
        this.movementSettings.RotationZNumeric.floatValueChangedCommand = new Func<TalmeroNumericVM, float, float, ICommand>(RotationZChangedCommand);
    }

    /// <summary>
    /// 平移步长改变时，同步平移数值的步长
    /// </summary>
    private ICommand ScaleChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return new ActionCommand(() =>
        {
            // Besides storing the new step, this makes it the increment used by the three
            // translation fields.
            vm.ValueFloat = newValue;
            this.movementSettings.TranslationXNumeric.FloatTick = newValue;
            this.movementSettings.TranslationYNumeric.FloatTick = newValue;
            this.movementSettings.TranslationZNumeric.FloatTick = newValue;
        });
    }

    /// <summary>
    /// 旋转步长改变时，同步旋转数值的步长
    /// </summary>
    private ICommand RatioChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return new ActionCommand(() =>
        {
            // Same for rotation: the new step becomes the increment of the three rotation fields.
            vm.ValueFloat = newValue;
            this.movementSettings.RotationXNumeric.FloatTick = newValue;
            this.movementSettings.RotationYNumeric.FloatTick = newValue;
            this.movementSettings.RotationZNumeric.FloatTick = newValue;
        });
    }

    /// <summary>
    /// Translation X, Y and Z map to the move types MD, BL and IE.
    /// </summary>
    private ICommand TranslationXChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.MD);
    }

    private ICommand TranslationYChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.BL);
    }

    private ICommand TranslationZChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.IE);
    }

    /// <summary>
    /// Rotation X, Y and Z map to the move types ROT, TOR and TIP.
    /// </summary>
    private ICommand RotationXChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.ROT);
    }

    private ICommand RotationYChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.TOR);
    }

    private ICommand RotationZChangedCommand(TalmeroNumericVM vm, float newValue, float oldValue)
    {
        return this.CreateMoveValueCommand(newValue, oldValue, TreatmentMoveType.TIP);
    }

    /// <summary>
    /// 根据数值变化发出治疗方案移动命令。
    /// </summary>
    /// <param name="newValue">变更后的值</param>
    /// <param name="oldValue">变更前的值</param>
    /// <param name="type">移动类型</param>
    /// <returns>移动命令，如果未处于选择模式或无选中的牙则返回 null</returns>
    private ICommand CreateMoveValueCommand(float newValue, float oldValue, TreatmentMoveType type)
    {
        OrthoSession session = SingletonBase<OrthoSessionManager>.Instance.GetFirst();
        if (session == null) return null;
        if (session.Display.Mode != ToothSelector.SelectMode.Tooth) return null;
        // ToList takes a copy of the selection as it is when the command is created.
        var toothIdList = session.Display.SelectedTeeth.ToList();
        if (toothIdList.Count == 0) return null;

        // A single tooth gets Set mode and several teeth get Add mode, and each entry carries both
        // the new and old value.
        TreatmentMoveMode moveMode = toothIdList.Count > 1 ? TreatmentMoveMode.Add : TreatmentMoveMode.Set;
        List<ToothMoveInfo> moveInfos = new List<ToothMoveInfo>();
        foreach (var tNum in toothIdList)
        {
            ToothMoveInfo moveInfo = new ToothMoveInfo();
            moveInfo.tNum = tNum;
            moveInfo.newValue = newValue;
            moveInfo.oldValue = oldValue;
            moveInfos.Add(moveInfo);
        }
        return new TreatmentMoveCommand(type, moveMode, moveInfos);
    }
}
