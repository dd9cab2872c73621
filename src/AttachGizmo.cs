/*
 * Drives an on-screen manipulator for a single selected attachment, made of twelve handles (three
 * translate, six scale and three rotate), each tied to one X, Y or Z axis of the gizmo frame.
 * ShowForSelection shows the gizmo only for exactly one attachment with a step info, and places it
 * by composing the step transform, the tooth axis and the attachment pose. Pressing a handle
 * snapshots the attachment pose and fixes a drag plane. Each mouse move then intersects the mouse
 * ray with that plane, turns the hit into gizmo-local space, derives a move, scale or spin
 * relative to the snapshot, and submits an AttachMoveCommand. Hover and held-handle state live in
 * two fields, and handle visibility is recomputed on press, release and camera facing.
 */
using System;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

#pragma warning disable CS8618 // 在退出构造函数时，不可为 null 的字段必须包含非 null 值。请考虑声明为可以为 null。
#pragma warning disable CS8603 // 可能返回 null 引用。

public class AttachGizmo : TalmeroViewModelSimple
{
    /// <summary>
    /// Math.Atan2 returns radians; this factor turns them into degrees, so the angles in
    /// GetAxisAngleValue and the spin passed to AxisAngleD are in degrees.
    /// </summary>
    private const double Rad2Deg = 180 / Math.PI;

    /// <summary>
    /// Each handle is built with this gizmo and a component type, and that type alone decides which
    /// branch of UpdateGizmo the handle drives.
    /// </summary>
    public readonly AttachGizmoViewModel TrsXHandle;
    public readonly AttachGizmoViewModel TrsYHandle;
    public readonly AttachGizmoViewModel TrsZHandle;
    public readonly AttachGizmoViewModel SclXLeftHandle;
    public readonly AttachGizmoViewModel SclXRightHandle;
    public readonly AttachGizmoViewModel SclYTopHandle;
    public readonly AttachGizmoViewModel SclYBottomHandle;
    public readonly AttachGizmoViewModel SclZFrontHandle;
    public readonly AttachGizmoViewModel SclZBackHandle;
    public readonly AttachGizmoViewModel RotXHandle;
    public readonly AttachGizmoViewModel RotYHandle;
    public readonly AttachGizmoViewModel RotZHandle;

    /// <summary>
    /// Handle under the pointer, or null. It is kept apart from selectedView so that leaving a held
    /// handle restores Selected rather than Normal.
    /// </summary>
    private AttachGizmoViewModel hoveredView;
    /// <summary>
    /// Handle being dragged. While it is non-null, mouse moves drive UpdateGizmo instead of hover
    /// testing.
    /// </summary>
    private AttachGizmoViewModel selectedView;
    private Vector2i startScreenPos;
    private ToothRenderData attachRenderInfo;
    private TreatmentStepInfo currentInfo;
    /// <summary>
    /// Attachment pose copied at press time. Every UpdateGizmo call builds from these values rather
    /// than from the live record, so moves do not compound.
    /// </summary>
    private Vector3d attachLocalPosition;
    private Quaterniond attachLocalRotation;
    private Vector3d attachLocalScale;
    /// <summary>
    /// Unit X, Y or Z axis of the pressed handle. It serves as the spin axis, as the move direction
    /// once turned by the press-time rotation, and as the plane normal for rotate handles.
    /// </summary>
    private Vector3d attachRotateAxis;
    /// <summary>
    /// Rotation gathered since the press, in whole turns: 0.25 means 90 degrees.
    /// </summary>
    private double continuousRot;
    /// <summary>
    /// Last pointer angle in degrees from GetAxisAngleValue, within (-180, 180].
    /// </summary>
    private double oldAxisAngle;
    private Plane3d plane;
    /// <summary>
    /// Gizmo-local point hit when the drag began, which GetMoveAmount measures from.
    /// </summary>
    private Vector3d attachAxisOriginValue;
    /// <summary>
    /// Cached once per drag so that every move maps world hits into gizmo space without inverting
    /// again.
    /// </summary>
    private Matrix4x4d attachAxisInverse;
    private Vector3d attachDeltaRotate;
    private Vector3d attachDeltaTranslate;
    /// <summary>
    /// Backing field of IsInteractive. When false, UpdateHandleVisibility does nothing.
    /// </summary>
    private bool _clickToAttach = true;
    /// <summary>
    /// World frame of the gizmo. It stays identity until AdjustGizmoTransform sets it.
    /// </summary>
    private Matrix4x4d attachAxisMatrix = Matrix4x4d.Identity;

    public AttachGizmo()
    {
        Visible = false;
        TrsXHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.TrsAxisX);
        TrsYHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.TrsAxisY);
        TrsZHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.TrsAxisZ);
        SclXLeftHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisXLeft);
        SclXRightHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisXRight);
        SclYTopHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisYTop);
        SclYBottomHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisYBottom);
        SclZFrontHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisZFront);
        SclZBackHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.SclAxisZBack);
        RotXHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.RotAxisX);
        RotYHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.RotAxisY);
        RotZHandle = new AttachGizmoViewModel(this, TreatmentAttachGizmoComponentType.RotAxisZ);
    }

    #region Visible

    /// <summary>
    /// The early return keeps the input handler from being activated twice and keeps a drag in
    /// progress from being reset. Reset then starts with no handle held and every handle visible.
    /// </summary>
    public void ShowToothGizmo()
    {
        if (Visible) return;
        TalmeroInput.ActivateInputHandler(TalmeroInputHandlers.TreatmentAttachGizmo);
        Visible = true;
        TalmeroInput.SetInputActions(TalmeroInputHandlers.TreatmentAttachGizmo, OnKeyDown, OnLeftMouseDown, null,
            OnMouseMove);
        Reset();
    }

    /// <summary>
    /// Mirrors ShowToothGizmo: it deactivates input and drops any held or hovered handle.
    /// </summary>
    public void HideGizmoSet()
    {
        if (!Visible) return;
        TalmeroInput.DeactivateInputHandler(TalmeroInputHandlers.TreatmentAttachGizmo);
        Visible = false;
        Reset();
    }

    #endregion

    public readonly TalmeroToggleVM ToggleViewModel = new TalmeroToggleVM();

    /// <summary>
    /// Null until ShowForSelection first assigns an attachment.
    /// </summary>
    public ToothRenderData CurrentAttachSource => attachRenderInfo;

    #region Cleanup

    /// <summary>
    /// OnLeftMousePress(null) releases a held handle, setting its state back to Normal and its
    /// offset to zero. When nothing was held that call returns without touching visibility, so the
    /// assignments below are what make all twelve handles visible in that case.
    /// </summary>
    private void Reset()
    {
        OnLeftMousePress(null);
        ResetIfNotHover();
        TrsXHandle.Visible = true;
        TrsYHandle.Visible = true;
        TrsZHandle.Visible = true;
        SclXLeftHandle.Visible = true;
        SclXRightHandle.Visible = true;
        SclYTopHandle.Visible = true;
        SclYBottomHandle.Visible = true;
        SclZFrontHandle.Visible = true;
        SclZBackHandle.Visible = true;
        RotXHandle.Visible = true;
        RotYHandle.Visible = true;
        RotZHandle.Visible = true;
    }

    #endregion


    #region GlobalInput

    /// <summary>
    /// While a handle is held, every move becomes a drag step. Otherwise a view raycast updates the
    /// hover, and a hit on a view without a gizmo view model clears it.
    /// </summary>
    private void OnMouseMove(Vector2i oldPos, Vector2i newPos)
    {
        if (selectedView != null)
        {
            UpdateGizmo(oldPos, newPos);
            return;
        }

        var viewHitInfo = default(TalmeroViewHitInfo);
        if (TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
        {
            var newHoveredView = viewHitInfo.hitView.GetViewModel<AttachGizmoViewModel>();
            if (newHoveredView == null)
            {
                ResetIfNotHover();
                return;
            }

            OnPointerEnter(newHoveredView);
            return;
        }

        ResetIfNotHover();
    }

    /// <summary>
    /// A Down over UI is ignored. A Down that hits a view selects that view's handle, or passes
    /// null when the view has none; a miss changes nothing. Up ends the drag through Reset, because
    /// each drag step has already sent its own command.
    /// </summary>
    private void OnLeftMouseDown(int reciever, TalmeroInputStatus status, Vector2i pos)
    {
        var viewHitInfo = default(TalmeroViewHitInfo);
        if (status == TalmeroInputStatus.Down)
        {
            if (TalmeroInput.IsMouseOverUI()) return;
            if (TalmeroPhysics.RaycastView(out viewHitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
            {
                var newHoveredView = viewHitInfo.hitView.GetViewModel<AttachGizmoViewModel>();
                OnLeftMousePress(newHoveredView);
            }
        }
        else if (status == TalmeroInputStatus.Up)
        {
            Reset();
        }
    }


    /// <summary>
    /// Registered as the key action in ShowToothGizmo; key input has no effect here.
    /// </summary>
    private void OnKeyDown(int reciever, TalmeroInputStatus status)
    {
    }

    #endregion

    /// <summary>
    /// Finds the gizmo axis most parallel to the camera's forward direction. The absolute dot
    /// product makes looking down either end count. Only that axis's rotate ring is shown, and its
    /// translate and scale handles are hidden. Example: identity frame and forward (0,0,1) give
    /// dotZ=1 with X and Y at 0, so RotZ is shown, RotX and RotY are hidden, and the Z translate
    /// and scale handles are hidden. On an exact tie no facing flag is true, so every ring hides. A
    /// held handle freezes visibility.
    /// </summary>
    public void UpdateHandleVisibility()
    {
        if (!_clickToAttach || !Visible || selectedView != null) return;
        var forward = TalmeroCameraManager.Instance.MainCamera.Forward;
        var axis = Vector3d.AxisX;
        // MultiplyVector leaves out translation, and normalizing removes scale, so each dot
        // product is a pure cosine.
        var axisX = attachAxisMatrix.MultiplyVector(ref axis).Normalized;
        axis = Vector3d.AxisY;
        var axisY = attachAxisMatrix.MultiplyVector(ref axis).Normalized;
        axis = Vector3d.AxisZ;
        var axisZ = attachAxisMatrix.MultiplyVector(ref axis).Normalized;
        var dotY = Math.Abs(Vector3d.Dot(ref axisY, ref forward));
        var dotX = Math.Abs(Vector3d.Dot(ref axisX, ref forward));
        var dotZ = Math.Abs(Vector3d.Dot(ref axisZ, ref forward));
        var facingY = dotY > dotX && dotY > dotZ;
        var facingX = dotX > dotY && dotX > dotZ;
        var facingZ = dotZ > dotY && dotZ > dotX;
        RotYHandle.Visible = facingY;
        RotXHandle.Visible = facingX;
        RotZHandle.Visible = facingZ;
        TrsYHandle.Visible = !facingY;
        SclYTopHandle.Visible = !facingY;
        SclYBottomHandle.Visible = !facingY;
        TrsXHandle.Visible = !facingX;
        SclXLeftHandle.Visible = !facingX;
        SclXRightHandle.Visible = !facingX;
        TrsZHandle.Visible = !facingZ;
        SclZFrontHandle.Visible = !facingZ;
        SclZBackHandle.Visible = !facingZ;
    }

    private void UpdateGizmo(Vector2i oldPos, Vector2i newPos)
    {
        if (selectedView == null || attachRenderInfo == null) return;
        var ray = (Ray3d)TalmeroPhysics.GetMouseRay();
        // When the ray is parallel to the plane or hits it behind the camera, the move is dropped
        // and no command is sent.
        if (!RayPlaneIntersect(ray, out var currentPosOnPlane)) return;
        var posOnPlaneInAttachSpace = attachAxisInverse.Multiply(ref currentPosOnPlane);
        // The temporaries start from the press snapshot, so each command carries a full pose in
        // which only what the handle affects changes.
        var tmpLocalPosition = attachLocalPosition;
        var tmpLocalRotation = attachLocalRotation;
        var tmpLocalScale = attachLocalScale;
        var tmpDeltaRotate = attachDeltaRotate;
        var tmpDeltaTranslate = attachDeltaTranslate;
        if (IsRotCom(selectedView.ComponentType))
        {
            var curAxisAngle = GetAxisAngleValue(posOnPlaneInAttachSpace.Normalized, selectedView.ComponentType);
            // A jump over 90 degrees is taken as atan2 wrapping across ±180 (179 to -179).
            // Resetting the old angle makes that step add nothing, instead of nearly a full turn.
            if (Math.Abs(oldAxisAngle - curAxisAngle) > 90)
            {
                oldAxisAngle = curAxisAngle;
            }

            // Example: old 10 and current 4 add 6/360 of a turn, which makes spinDelta 6 degrees.
            // Because the sum is old minus current, a falling atan2 angle spins positively.
            continuousRot += (oldAxisAngle - curAxisAngle) / 360;
            oldAxisAngle = curAxisAngle;
            var spinDelta = 360 * continuousRot;
            var deltaRot = Quaterniond.AxisAngleD(attachRotateAxis, spinDelta);
            // Multiplying on the right spins about the attachment's own axis, always measured from
            // the press-time rotation.
            tmpLocalRotation = attachLocalRotation * deltaRot;
            // Only the pressed ring's axis gets a new total, equal to its press value plus
            // spinDelta.
            switch (selectedView.ComponentType)
            {
                case TreatmentAttachGizmoComponentType.RotAxisX:
                    tmpDeltaRotate.x = attachDeltaRotate.x + spinDelta;
                    break;
                case TreatmentAttachGizmoComponentType.RotAxisY:
                    tmpDeltaRotate.y = attachDeltaRotate.y + spinDelta;
                    break;
                case TreatmentAttachGizmoComponentType.RotAxisZ:
                    tmpDeltaRotate.z = attachDeltaRotate.z + spinDelta;
                    break;
            }
        }
        else if (IsSclCom(selectedView.ComponentType))
        {
            var moveAmt = GetMoveAmount(posOnPlaneInAttachSpace, selectedView.ComponentType);
            var display = Vector3d.Zero;
            switch (selectedView.ComponentType)
            {
                case TreatmentAttachGizmoComponentType.SclAxisXRight:
                    // Scale is clamped to at least 0.1: a scale of 1.0 with moveAmt -1.5 gives
                    // 0.1. The display offset below is not clamped.
                    tmpLocalScale.x = Math.Max(0.1, attachLocalScale.x + moveAmt);
                    // For the X and Y handles, display equals the raw pointer displacement (vec
                    // minus press point). For the Z handles it is the negation of that
                    // displacement.
                    display.x = -moveAmt;
                    break;
                case TreatmentAttachGizmoComponentType.SclAxisXLeft:
                    tmpLocalScale.x = Math.Max(0.1, attachLocalScale.x + moveAmt);
                    display.x = moveAmt;
                    break;
                case TreatmentAttachGizmoComponentType.SclAxisYTop:
                    tmpLocalScale.y = Math.Max(0.1, attachLocalScale.y + moveAmt);
                    display.y = moveAmt;
                    break;
                case TreatmentAttachGizmoComponentType.SclAxisYBottom:
                    tmpLocalScale.y = Math.Max(0.1, attachLocalScale.y + moveAmt);
                    display.y = -moveAmt;
                    break;
                case TreatmentAttachGizmoComponentType.SclAxisZBack:
                    tmpLocalScale.z = Math.Max(0.1, attachLocalScale.z + moveAmt);
                    display.z = -moveAmt;
                    break;
                case TreatmentAttachGizmoComponentType.SclAxisZFront:
                    tmpLocalScale.z = Math.Max(0.1, attachLocalScale.z + moveAmt);
                    display.z = moveAmt;
                    break;
            }

            // Shifts the held handle's mesh along its axis. OnLeftMousePress sets it back to zero
            // on release.
            selectedView.Position = display;
        }
        else
        {
            var moveAmt = GetMoveAmount(posOnPlaneInAttachSpace, selectedView.ComponentType);
            var rotation = Matrix4x4d.Rotate(ref attachLocalRotation);
            // The handle axis is turned by the press-time rotation, so the move follows the
            // attachment's own axis, scaled by the signed distance from the press point.
            var moveDir = rotation.MultiplyVector(ref attachRotateAxis);
            tmpLocalPosition = attachLocalPosition + moveDir * moveAmt;
            // Only the Z handle adds its displacement to the translate totals; X and Y moves
            // change the position alone.
            if (selectedView.ComponentType == TreatmentAttachGizmoComponentType.TrsAxisZ)
            {
                tmpDeltaTranslate.z = attachDeltaTranslate.z + moveAmt;
            }
        }

        // One command is sent per mouse move. Its values are absolute, derived from the snapshot,
        // so each command replaces the pose rather than adding to it.
        CommandInvoker.InvokeCommand(new AttachMoveCommand(new AttachMoveInfo
        {
            attachRenderInfo = attachRenderInfo,
            newLocalPosition = tmpLocalPosition,
            newLocalRotation = tmpLocalRotation,
            newScale = tmpLocalScale,
            newDeltaRotate = tmpDeltaRotate,
            newDeltaTranslate = tmpDeltaTranslate
        }));
    }


    /// <summary>
    /// UpdateGizmo treats every type that is neither a rotate nor a scale type as a translate
    /// handle.
    /// </summary>
    private bool IsRotCom(TreatmentAttachGizmoComponentType c)
    {
        return c is TreatmentAttachGizmoComponentType.RotAxisX or TreatmentAttachGizmoComponentType.RotAxisY
            or TreatmentAttachGizmoComponentType.RotAxisZ;
    }

    private bool IsSclCom(TreatmentAttachGizmoComponentType c)
    {
        return c is TreatmentAttachGizmoComponentType.SclAxisXLeft or TreatmentAttachGizmoComponentType.SclAxisXRight
            or TreatmentAttachGizmoComponentType.SclAxisYTop or TreatmentAttachGizmoComponentType.SclAxisYBottom
            or TreatmentAttachGizmoComponentType.SclAxisZFront or TreatmentAttachGizmoComponentType.SclAxisZBack;
    }

    public Matrix4x4d GizmoTransform
    {
        set => SetProperty(ref attachAxisMatrix, value);
        get => attachAxisMatrix;
    }

    public bool IsInteractive
    {
        set => SetProperty(ref _clickToAttach, value, nameof(IsInteractive), true);
        get => _clickToAttach;
    }

    /// <summary>
    /// Pressing the handle that is already held does nothing. Switching resets the old handle's
    /// state and offset, then marks the new one Selected, forces it visible and starts a drag.
    /// Afterwards only the held handle is visible, or every handle when view is null.
    /// </summary>
    private void OnLeftMousePress(AttachGizmoViewModel view)
    {
        if (selectedView != view)
        {
            if (selectedView != null)
            {
                selectedView.SelectedMeshState = MeshSelectState.Normal;
                selectedView.Position = Vector3d.Zero;
            }

            selectedView = view;
            if (selectedView != null)
            {
                selectedView.SelectedMeshState = MeshSelectState.Selected;
                selectedView.Visible = true;
                startScreenPos = TalmeroPhysics.GetMouseScreenPos();
                OnMoveBegin(startScreenPos);
            }

            // True when no handle is held after the switch, despite the name.
            var noHovered = selectedView == null;
            TrsXHandle.Visible = noHovered || TrsXHandle == selectedView;
            TrsYHandle.Visible = noHovered || TrsYHandle == selectedView;
            TrsZHandle.Visible = noHovered || TrsZHandle == selectedView;
            SclXLeftHandle.Visible = noHovered || SclXLeftHandle == selectedView;
            SclXRightHandle.Visible = noHovered || SclXRightHandle == selectedView;
            SclYTopHandle.Visible = noHovered || SclYTopHandle == selectedView;
            SclYBottomHandle.Visible = noHovered || SclYBottomHandle == selectedView;
            SclZFrontHandle.Visible = noHovered || SclZFrontHandle == selectedView;
            SclZBackHandle.Visible = noHovered || SclZBackHandle == selectedView;
            RotXHandle.Visible = noHovered || RotXHandle == selectedView;
            RotYHandle.Visible = noHovered || RotYHandle == selectedView;
            RotZHandle.Visible = noHovered || RotZHandle == selectedView;
        }
    }

    #region MoveDetail

    /// <summary>
    /// Without an attachment no snapshot is taken; UpdateGizmo also returns early in that case.
    /// </summary>
    private void OnMoveBegin(Vector2i startPos)
    {
        if (attachRenderInfo == null) return;
        var attachInfo = attachRenderInfo.AttachmentRecord;
        attachLocalPosition = attachInfo.attachLocalPosition;
        attachLocalRotation = attachInfo.attachLocalRotation;
        attachLocalScale = attachInfo.attachLocalScale;
        attachDeltaRotate = attachInfo.attachDeltaRotate;
        attachDeltaTranslate = attachInfo.attachDeltaTranslate;

        // Each drag starts from zero turns, so spinDelta measures rotation since this press only.
        continuousRot = 0;
        attachRotateAxis = GetRotAxis(selectedView.ComponentType);
        var ray = (Ray3d)TalmeroPhysics.GetMouseRay();
        // The translation entries of the gizmo matrix, which give the gizmo origin in world space.
        var planeOrigin = new Vector3d(attachAxisMatrix.m14, attachAxisMatrix.m24, attachAxisMatrix.m34);
        // Rotate handles drag on the plane perpendicular to their world axis, so the hit circles
        // the axis. Translate and scale handles use a plane facing the camera ray origin, so the
        // hit follows the pointer.
        var planeNormal = IsRotCom(selectedView.ComponentType)
            ? attachAxisMatrix.MultiplyVector(ref attachRotateAxis).Normalized
            : (ray.origin - planeOrigin).Normalized;

        plane = new Plane3d(planeNormal, planeOrigin);


        attachAxisInverse = attachAxisMatrix.Inverse;
        // If the first ray misses the plane, attachAxisOriginValue and oldAxisAngle keep their
        // values from the previous drag.
        if (RayPlaneIntersect(ray, out var pointOnPlane))
        {
            attachAxisOriginValue = attachAxisInverse.Multiply(ref pointOnPlane);
            // Seeding the angle from the press point keeps the first move from jumping.
            oldAxisAngle = GetAxisAngleValue(attachAxisOriginValue.Normalized, selectedView.ComponentType);
        }
    }

    /// <summary>
    /// Maps each handle to its local unit axis. Unknown types get the zero vector.
    /// </summary>
    private Vector3d GetRotAxis(TreatmentAttachGizmoComponentType compType)
    {
        return compType switch
        {
            TreatmentAttachGizmoComponentType.TrsAxisX or TreatmentAttachGizmoComponentType.SclAxisXLeft or
                TreatmentAttachGizmoComponentType.SclAxisXRight or TreatmentAttachGizmoComponentType.RotAxisX =>
                Vector3d.AxisX,
            TreatmentAttachGizmoComponentType.TrsAxisY or TreatmentAttachGizmoComponentType.SclAxisYTop or
                TreatmentAttachGizmoComponentType.SclAxisYBottom or TreatmentAttachGizmoComponentType.RotAxisY =>
                Vector3d.AxisY,
            TreatmentAttachGizmoComponentType.TrsAxisZ or TreatmentAttachGizmoComponentType.SclAxisZFront or
                TreatmentAttachGizmoComponentType.SclAxisZBack or TreatmentAttachGizmoComponentType.RotAxisZ =>
                Vector3d.AxisZ,
            _ => Vector3d.Zero
        };
    }

    /// <summary>
    /// Points on the plane satisfy normal·p = constant. Example: origin (0,0,10), direction
    /// (0,0,-1), normal (0,0,1) and constant 0 give denom -1 and t=10, so the hit is (0,0,0).
    /// </summary>
    private bool RayPlaneIntersect(Ray3d ray, out Vector3d intersectPoint)
    {
        var denom = Vector3d.Dot(ref ray.direction, ref plane.normal);
        if (Math.Abs(denom) < 1e-10)
        {
            intersectPoint = Vector3d.Zero;
            return false; // 平行
        }
        var t = (plane.constant - Vector3d.Dot(ref ray.origin, ref plane.normal)) / denom;

        // 检查参数 t 是否表示前向交点
        if (t <= 0)
        {
            intersectPoint = Vector3d.Zero;
            return false; // 无效交点（起点后方）
        }
        
        // The check above has ensured t > 0, so the point lies ahead of the ray origin.
        intersectPoint = ray.PointAt(t);
        return true;
    }

    /// <summary>
    /// Angle in degrees of vec within the plane across the given axis, in (-180, 180]. Example:
    /// RotAxisZ with vec (1,0,0) gives atan2(1,0), which is 90. Non-rotate types give 0.
    /// </summary>
    private double GetAxisAngleValue(Vector3d vec, TreatmentAttachGizmoComponentType compType)
    {
        return compType switch
        {
            TreatmentAttachGizmoComponentType.RotAxisX => Math.Atan2(vec.y, vec.z) * Rad2Deg,
            TreatmentAttachGizmoComponentType.RotAxisY => Math.Atan2(vec.z, vec.x) * Rad2Deg,
            TreatmentAttachGizmoComponentType.RotAxisZ => Math.Atan2(vec.x, vec.y) * Rad2Deg,
            _ => 0
        };
    }

    /// <summary>
    /// Signed gizmo-local offset along the handle's axis from the press point, with the sign
    /// flipped for XRight, YBottom and ZFront. Example: SclAxisYBottom with press y 2 and current y
    /// 1.5 gives 0.5. Rotate types give 0.
    /// </summary>
    private double GetMoveAmount(Vector3d vec, TreatmentAttachGizmoComponentType compType)
    {
        return compType switch
        {
            TreatmentAttachGizmoComponentType.SclAxisXRight => attachAxisOriginValue.x - vec.x,
            TreatmentAttachGizmoComponentType.TrsAxisX or TreatmentAttachGizmoComponentType.SclAxisXLeft => vec.x -
                attachAxisOriginValue.x,
            TreatmentAttachGizmoComponentType.TrsAxisY or TreatmentAttachGizmoComponentType.SclAxisYTop => vec.y -
                attachAxisOriginValue.y,
            TreatmentAttachGizmoComponentType.SclAxisYBottom => attachAxisOriginValue.y - vec.y,
            TreatmentAttachGizmoComponentType.TrsAxisZ or TreatmentAttachGizmoComponentType.SclAxisZBack => vec.z -
                attachAxisOriginValue.z,
            TreatmentAttachGizmoComponentType.SclAxisZFront => attachAxisOriginValue.z - vec.z,
            _ => 0
        };
    }

    #endregion

    /// <summary>
    /// After the show or hide call, Visible is true only with exactly one attachment and a non-null
    /// step, so infos[0] exists when read. A changed step or attachment drops any drag, and the
    /// transform is refreshed every time.
    /// </summary>
    public void ShowForSelection(ToothSelector eventContext, TreatmentStepInfo newInfo)
    {
        var infos = eventContext.SelectedAttachments;
        if (infos.Count == 1 && newInfo != null)
        {
            ShowToothGizmo();
        }
        else
        {
            HideGizmoSet();
        }

        if (!Visible) return;
        var shouldReset = currentInfo != newInfo || attachRenderInfo != infos[0];
        attachRenderInfo = infos[0];
        currentInfo = newInfo;
        if (shouldReset)
        {
            Reset();
        }

        AdjustGizmoTransform(attachRenderInfo, currentInfo);
    }

    /// <summary>
    /// Shows the measured size of the attach the gizmo stands on (its mesh extents times its
    /// scale) in the attachment fields; the gizmo's view calls it once a frame.
    /// </summary>
    public void UpdateMesuredScale()
    {
        // Nothing is shown while the gizmo is hidden or has no attachment.
        if (!Visible || attachRenderInfo == null) return;
        TreatmentPlanHelper.UpdateAttachFieldState(SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>().AttachmentSettings, attachRenderInfo);
    }

    /// <summary>
    /// Builds the world frame: attachment position and rotation first, then the tooth axis, then
    /// the step transform for the selected tooth. Unit scale keeps the gizmo unstretched by
    /// attachment scale.
    /// </summary>
    private void AdjustGizmoTransform(ToothRenderData renderInfo, TreatmentStepInfo stepInfo)
    {
        var attachInfo = renderInfo.AttachmentRecord;
        var toothAxis = renderInfo.ToothRecord.toothAxis;
        var scale = Vector3d.One;
        var attachMatrix = Matrix4x4d.TRS(ref attachInfo.attachLocalPosition, ref attachInfo.attachLocalRotation,
            ref scale);
        var stepTransform = TreatmentTransformUtils.GenerateTransform(stepInfo.infoContainers[renderInfo.SelectedTooth]);
        GizmoTransform = stepTransform * toothAxis * attachMatrix;
    }


    /// <summary>
    /// Re-entering the same handle does nothing. Otherwise the previous hover is restored, and the
    /// new handle shows Hover unless it is the one held.
    /// </summary>
    private void OnPointerEnter(AttachGizmoViewModel view)
    {
        if (view == hoveredView) return;
        ResetIfNotHover();
        hoveredView = view;
        var isSelected = hoveredView == selectedView;
        hoveredView.SelectedMeshState = isSelected
            ? MeshSelectState.Selected
            : MeshSelectState.Hover;
    }

    #region AxisVM

    /// <summary>
    /// 未悬停时执行。
    /// </summary>
    private void ResetIfNotHover()
    {
        // A held handle goes back to Selected and any other to Normal, then hover is cleared.
        if (hoveredView == null) return;
        var isSelected = hoveredView == selectedView;
        hoveredView.SelectedMeshState = isSelected
            ? MeshSelectState.Selected
            : MeshSelectState.Normal;
        hoveredView = null;
    }

    #endregion
}
