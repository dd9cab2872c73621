/*
 * Attaches a set of nine drag handles to one selected tooth and turns pointer drags into tooth
 * moves. Selection calls show or hide the gizmo and place it on the tooth's current pose. Pointer
 * input then hovers or picks a handle. Picking a handle captures the drag state in BeginDrag, and
 * UpdateDrag reads that state on every move to send an absolute pose as a move command. While a
 * handle is held, only that handle stays visible. Otherwise the camera direction can optionally
 * narrow which handles are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using StringTables;

public class ToothGizmoViewModel2 : TalmeroViewModelSimple {
  public readonly TalmeroToggleVM ToggleOff = new TalmeroToggleVM();

  public readonly TalmeroToggleVM ToggleOn = new TalmeroToggleVM() { IsOn = true };

  /// <summary>
  /// Holds the identity until a tooth is selected; its translation column (m14, m24, m34) is used
  /// as the rotation centre when a drag begins.
  /// </summary>
  private Matrix4x4d gizmoTransform = Matrix4x4d.Identity;
  public readonly ToothGizmoViewModel RotAxisXHandle;
  public readonly ToothGizmoViewModel RotAxisYHandle;
  /// <summary>
  /// Built with the RotAxisY component type, so dragging it behaves exactly like RotAxisYHandle;
  /// the camera logic shows and hides both together.
  /// </summary>
  public readonly ToothGizmoViewModel RotAxisYSecondHandle;
  public readonly ToothGizmoViewModel RotAxisZHandle;
  public readonly ToothGizmoViewModel RotLeftHandle;
  public readonly ToothGizmoViewModel RotRightHandle;
  public readonly ToothGizmoViewModel TrsAxisXHandle;
  public readonly ToothGizmoViewModel TrsAxisYHandle;
  public readonly ToothGizmoViewModel TrsAxisZHandle;
  private ToothGizmoViewModel hoveredHandle;
  private ToothGizmoViewModel activeHandle;
  private Vector2i dragStartPos;
  private TreatmentStepInfo currentStep;
  private float gizmoScale = 20.39f;
  private bool autoHideGizmos = true;

  /// <summary>
  /// The fields from here to fullAngle are captured by BeginDrag and read by every UpdateDrag call,
  /// so each drag step is applied to the pose the tooth had when the drag started.
  /// </summary>
  private Vector3d origPos;
  private Quaterniond origRot;
  private double origRotCenter;
  private Matrix4x4d toothGen;
  private Vector3d localAxis;
  /// <summary>
  /// Rotation accumulated since the drag began, in turns (fractions of 360); UpdateDrag multiplies
  /// it by 360 to get degrees.
  /// </summary>
  private double remainRotation;
  private double fullAngle;
  private Plane3d plane;
  /// <summary>
  /// Gizmo-local hit point at drag start; translation offsets are measured from it.
  /// </summary>
  private Vector3d curPoint;
  /// <summary>
  /// Inverse of GizmoTransform at drag start, used to bring ray hits into gizmo-local coordinates.
  /// </summary>
  private Matrix4x4d original;
  /// <summary>
  /// Extents of the tooth along the tooth axis X, set by UpdateToothBounds; used as pivots for left
  /// and right side rotations.
  /// </summary>
  private Vector3d minPoint;
  private Vector3d maxPoint;

  /// <summary>
  /// Replaced only while the gizmo is visible; dragging and UpdatePosition act only when it holds
  /// exactly one tooth.
  /// </summary>
  private List<ToothId> selectedTeeth = new();

  /// <summary>
  /// Set when a drag has moved the tooth; the tooth gizmo view then calls UpdatePosition once a
  /// frame.
  /// </summary>
  public bool _isDirtyPosition;

  /// <summary>
  /// Starts hidden. In the extended variant three handles are disabled, and SetActiveHandle leaves
  /// the visibility of the left and right handles alone.
  /// </summary>
  public ToothGizmoViewModel2() {
    Visible = false;

    RotAxisXHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotAxisX);
    RotAxisYHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotAxisY);
    RotAxisYSecondHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotAxisY);
    RotAxisZHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotAxisZ);
    RotLeftHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotLeft);
    RotRightHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.RotRight);
    TrsAxisXHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.TrsAxisX);
    TrsAxisYHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.TrsAxisY);
    TrsAxisZHandle = new ToothGizmoViewModel(this, TreatmentToothGizmoComponentType.TrsAxisZ);

    if (AppVariants.IsExtendedVariant) {
      RotLeftHandle.IsEnabled = false;
      RotRightHandle.IsEnabled = false;
      RotAxisYHandle.IsEnabled = false;
    }
  }

  public float GizmoScale {
    get => gizmoScale;
    set => SetProperty(ref gizmoScale, value, StringTable.GetString344(), true);
  }

  public bool AutoHideGizmos {
    get => autoHideGizmos;
    set => SetProperty(ref autoHideGizmos, value, StringTable.GetString342(), true);
  }

  public Matrix4x4d GizmoTransform {
    get => gizmoTransform;
    set => SetProperty(ref gizmoTransform, value, StringTable.GetString341(), true);
  }

  public IReadOnlyList<ToothId> SelectedTeeth => selectedTeeth;

  /// <summary>
  /// Puts the gizmo back on the selected tooth's placement in the current step.
  /// </summary>
  public void UpdatePosition() {
    _isDirtyPosition = false;
    // Without a step, or with other than exactly one tooth, the transform is left as is but the
    // dirty flag is still cleared.
    if (currentStep is null || selectedTeeth.Count != 1) return;
    var toothInfo = currentStep.infoContainers[selectedTeeth[0]];
    // Uses the same formula as UpdateToothBounds: the tooth's step pose applied after its axis
    // frame.
    GizmoTransform = TreatmentTransformUtils.GenerateTransform(toothInfo) * toothInfo.toothAxis;
  }

  private void ResetHandles() {
    // Clearing the active handle first returns its mesh to Normal and ends any drag. The explicit
    // assignments below also show the side handles, which SetActiveHandle skips in the extended
    // variant.
    SetActiveHandle(null);
    ClearHover();

    RotAxisXHandle.Visible = true;
    RotAxisYHandle.Visible = true;
    RotAxisYSecondHandle.Visible = true;
    RotAxisZHandle.Visible = true;
    RotLeftHandle.Visible = true;
    RotRightHandle.Visible = true;
    TrsAxisXHandle.Visible = true;
    TrsAxisYHandle.Visible = true;
    TrsAxisZHandle.Visible = true;
  }

  private void ClearHover() {
    if (hoveredHandle is null) return;
    // A hovered handle that is also being held goes back to Selected rather than Normal.
    var held = hoveredHandle == activeHandle;
    hoveredHandle.MeshSelect = held ? MeshSelectState.Selected : MeshSelectState.Normal;
    hoveredHandle = null;
  }

  private void SetHover(ToothGizmoViewModel yField) {
    // Returning early when the pointer stays on the same handle avoids resetting mesh states on
    // every move.
    if (hoveredHandle == yField) return;
    ClearHover();
    hoveredHandle = yField;
    hoveredHandle.MeshSelect = hoveredHandle == activeHandle ? MeshSelectState.Selected : MeshSelectState.Hover;
  }

  private void SetActiveHandle(ToothGizmoViewModel yField) {
    if (activeHandle == yField) return;
    if (activeHandle is not null) {
      activeHandle.MeshSelect = MeshSelectState.Normal;
    }

    activeHandle = yField;
    // Activating a handle starts the drag at once. activeHandle must already be assigned, because
    // BeginDrag reads its component type. Passing null ends the drag without calling BeginDrag.
    if (activeHandle != null) {
      activeHandle.MeshSelect = MeshSelectState.Selected;
      activeHandle.Visible = true;
      dragStartPos = TalmeroPhysics.GetMouseScreenPos();
      BeginDrag(dragStartPos);
    }

    // While a handle is held, every other handle is hidden; with none held, all of them are shown.
    var visible = activeHandle == null;
    RotAxisXHandle.Visible = visible || RotAxisXHandle == activeHandle;
    RotAxisYHandle.Visible = visible || RotAxisYHandle == activeHandle;
    RotAxisYSecondHandle.Visible = visible || RotAxisYSecondHandle == activeHandle;
    RotAxisZHandle.Visible = visible || RotAxisZHandle == activeHandle;
    if (!AppVariants.IsExtendedVariant) {
      RotLeftHandle.Visible = visible || RotLeftHandle == activeHandle;
      RotRightHandle.Visible = visible || RotRightHandle == activeHandle;
    }

    TrsAxisXHandle.Visible = visible || TrsAxisXHandle == activeHandle;
    TrsAxisYHandle.Visible = visible || TrsAxisYHandle == activeHandle;
    TrsAxisZHandle.Visible = visible || TrsAxisZHandle == activeHandle;
  }

  private void Hide() {
    // The early return keeps repeated calls from deactivating the input handler twice.
    if (!Visible) return;
    TalmeroInput.DeactivateInputHandler(StringTable.GetString349());
    Visible = false;
    ResetHandles();
  }

  /// <summary>
  /// Runs the same steps as ApplyToothSelection.
  /// </summary>
  public void ApplyToothSelectionCopy(ToothSelector selection, TreatmentStepInfo tsi) {
    var teeth = selection.SelectedTeeth;
    // Shown only for exactly one tooth and a non-null step. Otherwise the gizmo is hidden, and
    // currentStep and selectedTeeth keep their old values.
    if (teeth.Count == 1 && tsi != null) {
      Show();
    } else {
      Hide();
    }

    if (Visible) {
      var fTeethNum = teeth.First();
      UpdateToothBounds(fTeethNum, tsi);

      // Handles are reset only when the step changes; reselecting within the same step keeps the
      // current handle state.
      if (currentStep != tsi) {
        // 刷新
        ResetHandles();
      }

      currentStep = tsi;

      // ToList makes a separate list, so later changes to the selector's collection do not reach
      // the gizmo.
      selectedTeeth = teeth.ToList();
    }
  }

  private void Show() {
    if (Visible) return;
    // The handler is activated before its callbacks are registered: key, button, no third
    // callback, and move.
    TalmeroInput.ActivateInputHandler(StringTable.GetString349());
    Visible = true;
    TalmeroInput.SetInputActions(
                              StringTable.GetString349(),
                              OnInputKey,
                              OnInputButton,
                              null,
                              OnInputMove);
    ResetHandles();
  }

  public void ApplyToothSelection(ToothSelector selection, TreatmentStepInfo tsi) {
    var teeth = selection.SelectedTeeth;
    if (teeth.Count == 1 && tsi != null) {
      Show();
    } else {
      Hide();
    }

    if (Visible) {
      var fTeethNum = teeth.First();
      UpdateToothBounds(fTeethNum, tsi);
      if (currentStep != tsi) {
        // 刷新
        ResetHandles();
      }

      currentStep = tsi;

      selectedTeeth = teeth.ToList();
    }
  }

  /// <summary>
  /// Picks the gizmo axis most aligned with the camera's forward direction; the absolute dot
  /// product ignores which way the axis points. For example, when looking straight down gizmo Y,
  /// dotY is 1 and dotX and dotZ are 0. The Y rotation, second Y and side handles are then shown,
  /// and TrsAxisY, RotAxisX and RotAxisZ are hidden. With a tie such as dotX = dotY = 0.707, no
  /// facing flag is set, so every rotation handle is hidden and every translation handle is shown.
  /// </summary>
  public void UpdateHandleVisibilityByCamera() {
    if (!autoHideGizmos || !Visible || activeHandle is not null) return;
    var forward = TalmeroCameraManager.Instance.MainCamera.Forward;
    var axisX = GizmoTransform.MultiplyVector(Vector3d.AxisX).Normalized;
    var axisY = GizmoTransform.MultiplyVector(Vector3d.AxisY).Normalized;
    var axisZ = GizmoTransform.MultiplyVector(Vector3d.AxisZ).Normalized;
    var dotY = Math.Abs(Vector3d.Dot(axisY, forward));
    var dotX = Math.Abs(Vector3d.Dot(axisX, forward));
    var dotZ = Math.Abs(Vector3d.Dot(axisZ, forward));
    var facingY = dotY > dotX && dotY > dotZ;
    var facingX = dotX > dotY && dotX > dotZ;
    var facingZ = dotZ > dotY && dotZ > dotX;
    RotAxisYHandle.Visible = facingY;
    RotAxisYSecondHandle.Visible = facingY;
    RotAxisXHandle.Visible = facingX;
    RotAxisZHandle.Visible = facingZ;
    RotLeftHandle.Visible = facingY;
    RotRightHandle.Visible = facingY;
    TrsAxisYHandle.Visible = !facingY;
    TrsAxisXHandle.Visible = !facingX;
    TrsAxisZHandle.Visible = !facingZ;
  }

  /// <summary>
  /// Performs the same computation as UpdateHandleVisibilityByCamera.
  /// </summary>
  public void UpdateHandleVisibilityFromView() {
    if (!autoHideGizmos || !Visible || activeHandle is not null) return;
    var forward = TalmeroCameraManager.Instance.MainCamera.Forward;
    var axisX = GizmoTransform.MultiplyVector(Vector3d.AxisX).Normalized;
    var axisY = GizmoTransform.MultiplyVector(Vector3d.AxisY).Normalized;
    var axisZ = GizmoTransform.MultiplyVector(Vector3d.AxisZ).Normalized;
    var dotY = Math.Abs(Vector3d.Dot(axisY, forward));
    var dotX = Math.Abs(Vector3d.Dot(axisX, forward));
    var dotZ = Math.Abs(Vector3d.Dot(axisZ, forward));
    var facingY = dotY > dotX && dotY > dotZ;
    var facingX = dotX > dotY && dotX > dotZ;
    var facingZ = dotZ > dotY && dotZ > dotX;
    RotAxisYHandle.Visible = facingY;
    RotAxisYSecondHandle.Visible = facingY;
    RotAxisXHandle.Visible = facingX;
    RotAxisZHandle.Visible = facingZ;
    RotLeftHandle.Visible = facingY;
    RotRightHandle.Visible = facingY;
    TrsAxisYHandle.Visible = !facingY;
    TrsAxisXHandle.Visible = !facingX;
    TrsAxisZHandle.Visible = !facingZ;
  }

  private void BeginDrag(Vector2i newPos) {
    // If this returns early, the handle stays active but the drag fields keep their old values.
    if (currentStep is null || selectedTeeth.Count != 1) return;
    var toothInfo = currentStep.infoContainers[selectedTeeth[0]];
    // 目标原先transform
    origPos = toothInfo.translation;
    origRot = toothInfo.rotation;
    origRotCenter = toothInfo.rotCenterDict[StringTable.GetString72()];
    toothGen = toothInfo.toothAxis;
    remainRotation = 0;
    localAxis = GetLocalAxis(activeHandle.ComponentType);
    var ray3d = (Ray3d)TalmeroPhysics.GetMouseRay();
    var rotCenter = new Vector3d(GizmoTransform.m14, GizmoTransform.m24, GizmoTransform.m34);
    Vector3d normal;
    // For a rotation, the plane is perpendicular to the handle's world axis through the gizmo
    // centre, so the pointer circles around that axis. For a translation, the plane faces the ray
    // origin, so pointer motion maps to local offsets.
    if (IsRotation(activeHandle.ComponentType)) {
      normal = GizmoTransform.MultiplyVector(ref localAxis).Normalized;
    } else {
      normal = (ray3d.origin - rotCenter).Normalized;
    }

    plane = new Plane3d(normal, rotCenter);
    // Taken at drag start because GizmoTransform can be moved during the drag through
    // UpdatePosition.
    original = GizmoTransform.Inverse;
    // If the ray misses, curPoint and fullAngle keep their values from the previous drag.
    if (TryIntersectPlane(ray3d, out var vector3D)) {
      curPoint = original.Multiply(ref vector3D);
      fullAngle = ComputeAngle(curPoint.Normalized, activeHandle.ComponentType);
    }
  }

  private void UpdateToothBounds(ToothId ti, TreatmentStepInfo tsi) {
    // Projects every vertex onto the tooth axis X, measured from the axis origin. For projections
    // of -4, 1 and 3, minPoint is (-4,0,0) and maxPoint is (3,0,0). An empty mesh leaves
    // double.MaxValue and double.MinValue.
    var mesh = tsi.MeshInfo.teethData[ti];
    var toothInfo = tsi.infoContainers[ti];
    var gen = toothInfo.toothAxis;
    GizmoTransform = TreatmentTransformUtils.GenerateTransform(toothInfo) * gen;
    var vmin = double.MaxValue;
    var vmax = double.MinValue;

    var axis = gen.MultiplyVector(Vector3d.AxisX).Normalized;
    var dragPoint = gen.Multiply3x4(Vector3d.Zero);
    foreach (var vertId in mesh.VertexIter()) {
      var v = mesh.GetVertex(vertId);
      var v2 = v - dragPoint;
      var lp = Vector3d.Dot(v2, axis);
      if (lp < vmin) {
        vmin = lp;
      }

      if (lp > vmax) {
        vmax = lp;
      }
    }

    minPoint = new Vector3d(vmin, 0, 0);
    maxPoint = new Vector3d(vmax, 0, 0);
  }

  private Vector3d GetLocalAxis(TreatmentToothGizmoComponentType anchor) {
    return anchor switch {
      TreatmentToothGizmoComponentType.TrsAxisX or TreatmentToothGizmoComponentType.RotAxisX => Vector3d.AxisX,
      TreatmentToothGizmoComponentType.TrsAxisY
        or TreatmentToothGizmoComponentType.RotAxisY
        or TreatmentToothGizmoComponentType.RotLeft
        or TreatmentToothGizmoComponentType.RotRight => Vector3d.AxisY,
      TreatmentToothGizmoComponentType.TrsAxisZ or TreatmentToothGizmoComponentType.RotAxisZ => Vector3d.AxisZ,
      _                                                                                      => Vector3d.Zero
    };
  }

  /// <summary>
  /// Solves dot(origin + t·direction, normal) = constant. For example, origin (0,0,10), direction
  /// (0,0,-1), normal (0,0,1) and constant 0 give bottom -1, t 10 and a hit at (0,0,0). A ray
  /// parallel to the plane, or a hit behind the origin (t &lt;= 0), returns false.
  /// </summary>
  private bool TryIntersectPlane(Ray3d ray3d, out Vector3d hitPoint) {
    var bottom = Vector3d.Dot(ray3d.direction, plane.normal);
    if (Math.Abs(bottom) < 1e-10) {
      hitPoint = Vector3d.Zero;
      return false;
    }

    var t = (plane.constant - Vector3d.Dot(ray3d.origin, plane.normal)) / bottom;
    if (t <= 0) {
      hitPoint = Vector3d.Zero;
      return false;
    }

    hitPoint = ray3d.PointAt(t);
    return true;
  }

  private void UpdateDrag(Vector2i newPos, Vector2i delta) {
    if (activeHandle is null || selectedTeeth.Count != 1) return;
    var ray3d = (Ray3d)TalmeroPhysics.GetMouseRay();
    if (!TryIntersectPlane(ray3d, out var vector3d)) return;
    var localPoint = original.Multiply(ref vector3d);
    var targetAxis = activeHandle.ComponentType;
    var toothNum = selectedTeeth[0];
    Vector3d targetPos;
    Quaterniond targetRot;
    if (IsRotation(targetAxis)) {
      var curPos = localPoint.Normalized;
      var newAngle = ComputeAngle(curPos, targetAxis);
      // A jump of more than 90 degrees is treated as Atan2 wrapping past ±180, so the delta is
      // zero. For example, 179 to -179 resyncs without turning the tooth.
      if (Math.Abs(fullAngle - newAngle) > 90) {
        fullAngle = newAngle;
      }

      // The delta is old minus new, so a growing pointer angle gives a negative rotation.
      var deltaAngle = fullAngle - newAngle;
      // X and Z rotations are damped to a third: a 30 degree sweep adds 30/360/3 to
      // remainRotation, which is 10 degrees.
      var t2 = targetAxis switch {
        TreatmentToothGizmoComponentType.RotAxisX => 1d / 3,
        TreatmentToothGizmoComponentType.RotAxisZ => 1d / 3,
        _                                         => 1d
      };
      remainRotation += deltaAngle / 360 * t2;
      fullAngle = newAngle;
      // The angle is the total since drag start and is applied to the original pose each time, not
      // added to the current one.
      var angle = remainRotation * 360;
      if (IsSideRotation(targetAxis)) {
        var pivot = targetAxis == TreatmentToothGizmoComponentType.RotLeft
                    ? minPoint
                    : maxPoint;
        (targetPos, targetRot) = TreatmentTransformUtils.ComputeRotate(toothGen, origPos, origRot, 0, localAxis, pivot, angle);
      } else {
        (targetPos, targetRot) = TreatmentTransformUtils.ComputeRotate(toothGen, origPos, origRot, 0, localAxis, angle, origRotCenter);
      }
    } else {
      // The offset is the local movement along the handle's axis since drag start, so it is also
      // absolute.
      var offset = ComputeTranslation(localPoint, targetAxis);
      (targetPos, targetRot) = TreatmentTransformUtils.ComputeTranslate(toothGen, origPos, origRot, 0, localAxis, offset, origRotCenter);
    }

    var moveInfo = new List<ToothMoveInfo> {
      new() { tNum = toothNum, translation = targetPos, rotation = targetRot }
    };
    // The command sets the full pose; the dirty flag lets the gizmo follow the tooth.
    CommandInvoker.InvokeCommand(new TreatmentMoveCommand(TreatmentMoveType.All, TreatmentMoveMode.Set, moveInfo));
    _isDirtyPosition = true;
  }

  private bool IsRotation(TreatmentToothGizmoComponentType am) {
    return am is TreatmentToothGizmoComponentType.RotAxisX or TreatmentToothGizmoComponentType.RotAxisY
             or TreatmentToothGizmoComponentType.RotAxisZ
             or TreatmentToothGizmoComponentType.RotLeft
             or TreatmentToothGizmoComponentType.RotRight;
  }

  private bool IsSideRotation(TreatmentToothGizmoComponentType am) {
    return am is TreatmentToothGizmoComponentType.RotLeft or TreatmentToothGizmoComponentType.RotRight;
  }

  private double ComputeTranslation(Vector3d curPos, TreatmentToothGizmoComponentType field) {
    return field switch {
      TreatmentToothGizmoComponentType.TrsAxisX => curPos.x - curPoint.x,
      TreatmentToothGizmoComponentType.TrsAxisY => curPos.y - curPoint.y,
      TreatmentToothGizmoComponentType.TrsAxisZ => curPos.z - curPoint.z,
      _                                         => 0,
    };
  }

  /// <summary>
  /// Returns the pointer's angle in degrees within the plane perpendicular to the handle's axis, in
  /// the range -180 to 180.
  /// </summary>
  private double ComputeAngle(Vector3d curPos, TreatmentToothGizmoComponentType field) {
    return field switch {
      TreatmentToothGizmoComponentType.RotAxisY
        or TreatmentToothGizmoComponentType.RotLeft
        or TreatmentToothGizmoComponentType.RotRight => Math.Atan2(curPos.z, curPos.x) * (180 / Math.PI),
      TreatmentToothGizmoComponentType.RotAxisZ => Math.Atan2(curPos.x, curPos.y) * (180 / Math.PI),
      TreatmentToothGizmoComponentType.RotAxisX => Math.Atan2(curPos.y, curPos.z) * (180 / Math.PI),
      _                                         => 0,
    };
  }

  private void OnInputKey(int tx, TalmeroInputStatus wc) {
  }

  /// <summary>
  /// The button index tx is not read, so any button press or release acts. A press over UI is
  /// ignored. A hit view without a ToothGizmoViewModel passes null, which releases any held handle.
  /// </summary>
  private void OnInputButton(int tx, TalmeroInputStatus wc, Vector2i vector2I) {
    TalmeroViewHitInfo hitInfo = default;
    if (wc == TalmeroInputStatus.Down) {
      if (TalmeroInput.IsMouseOverUI()) return;
      if (TalmeroPhysics.RaycastView(out hitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false))) {
        var handle = hitInfo.hitView.GetViewModel<ToothGizmoViewModel>();
        SetActiveHandle(handle);
      }
    } else if (wc == TalmeroInputStatus.Up) {
      // Any release ends the drag and shows every handle again.
      ResetHandles();
    }
  }

  private void OnInputMove(Vector2i newPos, Vector2i delta) {
    // While a handle is held, moves drive the drag; otherwise they only update the hover
    // highlight.
    if (activeHandle is not null) {
      UpdateDrag(newPos, delta);
    } else {
      TalmeroViewHitInfo hitInfo = default;
      if (TalmeroPhysics.RaycastView(out hitInfo, float.MaxValue, LayerUtility.GetViewLayerMask(false))) {
        var handle = hitInfo.hitView.GetViewModel<ToothGizmoViewModel>();
        if (handle is null) {
          ClearHover();
        } else {
          SetHover(handle);
        }
      } else {
        ClearHover();
      }
    }
  }
}
