/*
 * Lets the user pick an attachment type from a list, see it as a cursor that follows the tooth
 * surface, click to add it to a tooth, and drag or resize existing attachments. A view model is
 * bound first through SetViewModel or AssignViewModel. One of the Enable methods then registers
 * OnInputPress and OnPointerMove and captures the session display as selection, which every input
 * path reads through IsInputInactive and ToothLayerMask. On pointer moves the controller either
 * updates the cursor or, once BeginDrag has recorded an attachment, moves it with
 * AttachMoveCommand until the button is released. Numeric fields in the view model produce scale
 * and offset commands for the attachment currently selected in the display.
 */
using System;
using System.Linq;

using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;
using StringTables;

public class AttachController
{
    /// <summary>
    /// Null until a view model is bound; every Enable and Disable method returns without effect
    /// while it is null.
    /// </summary>
    private AttachmentListViewModel listViewModel;
    /// <summary>
    /// Stops a second enable or disable from running twice; together with selection it decides
    /// IsInputInactive.
    /// </summary>
    private bool inputActive;
    /// <summary>
    /// Display of the first session, captured on enable and set back to null on disable.
    /// </summary>
    private ToothSelector selection;
    /// <summary>
    /// Both render objects are created once in ShowAttachPreview and then reused; their mesh is
    /// null when no type is chosen, which is what HasCursorMesh tests.
    /// </summary>
    private MeshRenderObject cursorObject;
    private MeshRenderObject previewObject;
    /// <summary>
    /// Attachment hit at press time; while it is non-null a drag is in progress, until EndDrag
    /// clears it.
    /// </summary>
    private ToothRenderData draggedAttach;
    private Vector3d dragStartNormal;
    /// <summary>
    /// Stays false until the pointer has moved more than 6 pixels from dragStartScreenPos and has
    /// landed on the dragged tooth.
    /// </summary>
    private bool dragStarted;
    private Vector2i dragStartScreenPos;
    /// <summary>
    /// dragStartInfo keeps the record as it was at press and is the rotation base for every move;
    /// dragMoveInfo is the copy rewritten and sent on each move.
    /// </summary>
    private AttachMoveInfo dragStartInfo;
    private AttachMoveInfo dragMoveInfo;

    private bool IsCursorVisible => HasCursorMesh && cursorObject.Visible;

    public void DisableAttachInput()
    {
        if (listViewModel == null)
        {
            return;
        }

        if (inputActive == false)
        {
            return;
        }

        // Clearing selection makes every input callback return early through IsInputInactive, and
        // the cursor and preview meshes are dropped.
        inputActive = false;
        selection = null;
        ClearAttachPreview();
        TalmeroInput.DeactivateInputHandler(StringTable.GetString19());
    }

    /// <summary>
    /// Turns a size typed into the UI into a scale factor for one axis of the selected attachment
    /// by dividing it by that axis extent of the mesh bounding box. For example, a width of 2.0 on
    /// a mesh 4.0 wide gives scale.x = 0.5. Returns null when no attachment is selected in attach
    /// mode or when its mesh is missing.
    /// </summary>
    private ICommand CreateScaleCommand(TalmeroNumericVM _, float newValue, float oldValue, int index)
    {
        AttachMoveInfo? attachMoveInfo = GetSelectedMoveInfo(out TreatmentStepInfo _);

        if (attachMoveInfo == null)
        {
            return null;
        }

        AttachMoveInfo info = attachMoveInfo.Value;
        Vector3d scale = info.newScale;
        
        var mesh = SingletonBase<AttachManager>.Instance.GetMesh(info.attachRenderInfo.AttachmentRecord, false);

        if (mesh == null)
        {
            return null;
        }
        
        AxisAlignedBox3d axisAlignedBox3d = mesh.GetBoundingBox();

        // Values at or below float epsilon, and index values outside 0 to 2, leave the scale
        // unchanged. A zero or negative size therefore never yields a zero scale, yet a command
        // with the current scale is still returned.
        if (newValue > 1.1920929e-07f)
        {
            if (index == 0)
            {
                newValue /= (float)axisAlignedBox3d.Width;
            }
            else if (index == 1)
            {
                newValue /= (float)axisAlignedBox3d.Height;
            }
            else if (index == 2)
            {
                newValue /= (float)axisAlignedBox3d.Depth;
            }

            if (index == 0)
            {
                scale.x = newValue;
            }
            else if (index == 1)
            {
                scale.y = newValue;
            }
            else if (index == 2)
            {
                scale.z = newValue;
            }
        }

        info.newScale = scale;
        
        return new AttachMoveCommand(info);
    }

    /// <summary>
    /// Hooks the four numeric fields to command factories and fills the attachment list. It runs
    /// for every newly bound model, so each model gets its own full set of items.
    /// </summary>
    private void BindViewModel()
    {
        listViewModel.FirstRangeNumeric.floatValueChangedCommand = OnFirstRangeChanged;
        listViewModel.SecondRangeNumeric.floatValueChangedCommand = OnSecondRangeChanged;
        listViewModel.ThirdRangeNumeric.floatValueChangedCommand = OnThirdRangeChanged;
        listViewModel.OffsetNumeric.floatValueChangedCommand = OnOffsetChanged;
        
        foreach (AttachType value in Enum.GetValues(typeof(AttachType)))
        {
            AddAttachmentItem(value);
        }
    }

    private void HideCursor()
    {
        if (cursorObject == null)
        {
            return;
        }

        cursorObject.Visible = false;
    }

    /// <summary>
    /// Creates the cursor and preview objects on first use and gives both the mesh for the chosen
    /// type. The preview is shown at once, while the cursor stays hidden until UpdateCursor finds a
    /// tooth under the pointer. Nothing changes if the manager has no mesh for the label and
    /// source.
    /// </summary>
    private void ShowAttachPreview(AttachmentViewModel attachment)
    {   
        RenderHandler renderer = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Renderer;
                
        IMesh mesh = SingletonBase<AttachManager>.Instance.GetMesh(attachment.Label, attachment.AttachSource, false);
        
        if (mesh == null)
        {
            return;
        }
        
        if (cursorObject == null)
        {
            cursorObject = renderer.CreateObject<MeshRenderObject>(StringTable.GetString20());
            cursorObject.Layer = LayerUtility.GetLayer(TalmeroLayer.HUD1);
            cursorObject.SetUseCollider(false, true);
        }
        
        if (previewObject == null)
        {
            previewObject = renderer.CreateObject<MeshRenderObject>(StringTable.GetString21());
            previewObject.Layer = LayerUtility.GetLayer(TalmeroLayer.Preview);
            previewObject.SetUseCollider(false, true);
        }

        // Dimple types use one material path and all other types use the other; the cursor and
        // preview share the same material.
        string path = AttachManager.IsDimple(attachment.AttachType) ? StringTable.GetString23() : StringTable.GetString22();
        
        var material = SingletonBase<MaterialHandler>.Instance.CreateOrFindMaterial(path, 0);
        
        cursorObject.SetMaterial(material);
        previewObject.SetMaterial(material);

        previewObject.SetMesh(mesh, true);
        previewObject.Visible = true;

        cursorObject.SetMesh(mesh, true);
        cursorObject.Visible = false;

        // The camera is turned to the back view and its orthographic size is set; if the camera is
        // absent, the preview is still shown.
        ITalmeroCamera camera = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(6);

        if (camera != null)
        {
            camera.SetCameraRotation(CameraRotation.Back);
            camera.OrthographicSize = 4f;
        }
    }

    private ICommand CreateToggleCommand(TalmeroToggleVM toggle)
    {
        // The toggle's own state is flipped inside the command, so selected stays null only if
        // the toggle is not in the list.
        return new ActionCommand((() =>
        {
            toggle.IsOn = !toggle.IsOn;

            AttachmentViewModel selected = null;

            // Every other toggle is switched off, so at most one type stays on, and the entry that
            // owns this toggle is remembered.
            foreach (AttachmentViewModel attachment in listViewModel.Attachments)
            {
                if (attachment.SelectToggle == toggle)
                {
                    selected = attachment;
                    continue;
                }

                attachment.SelectToggle.IsOn = false;
            }

            // Any selection in the display is cleared whenever a type is toggled, whether on or
            // off.
            SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display.NotifyClearSelection();
            
            if (toggle.IsOn == false)
            {
                ClearAttachPreview();
            }
            else
            {
                ShowAttachPreview(selected);
            }
        }));
    }

    /// <summary>
    /// Moves the dragged attachment over the surface of its own tooth. Nothing happens until the
    /// pointer leaves a 6-pixel box around the press point: from (100,100), a move to (104,105) is
    /// ignored while (107,100) starts the drag. Each move that hits UI, view widgets, another tooth
    /// or empty space is ignored, so the attachment stays where it last was.
    /// </summary>
    private void DragAttach()
    {
        if (draggedAttach == null)
        {
            return;
        }

        TalmeroViewHitInfo viewHit = default;
        TalmeroHitInfo hit = default;
        
        if (dragStarted == false)
        {
            var s = TalmeroPhysics.GetMouseScreenPos();
            
            if(Math.Abs(s.x - dragStartScreenPos.x) <= 6 && Math.Abs(s.y - dragStartScreenPos.y) <= 6)
            {
                return;
            }
            
            if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHit, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
            {
                return;
            }

            TalmeroHitInfo startHit = default;
            
            if (TalmeroPhysics.Raycast(out startHit, float.MaxValue, ToothLayerMask) == false)
            {
                return;
            }
            
            ToothId startToothId = selection.CurrentModel.FindToothId(startHit.renderObject);
            
            if(startToothId.Invalid || startToothId != draggedAttach.SelectedTooth)
            {
                return;
            }
            
            // The surface normal at the drag start is the reference; each later hit rotates the
            // attachment by the turn from this normal to the new one, so it follows the tooth
            // curvature.
            dragStartNormal = startHit.normal;
            dragStarted = true;
        }

        if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHit, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
        {
            return;
        }
        
        if (TalmeroPhysics.Raycast(out hit, float.MaxValue, ToothLayerMask) == false)
        {
            return;
        }

        ToothId toothId = selection.CurrentModel.FindToothId(hit.renderObject);

        if (toothId.Invalid || toothId != draggedAttach.SelectedTooth)
        {
            return;
        }

        MeshRenderObject meshRenderObject = (hit.renderObject as MeshRenderObject);

        var ray = TalmeroPhysics.GetMouseRay();
               
        if (!IsHitOnToothMesh(toothId, meshRenderObject, (Ray3d)ray))
        {
            return;
        }

        // The inverse tooth axis maps the local hit into the tooth frame, where attachment
        // positions are stored, as PlaceAttach also does.
        var toothAxis = draggedAttach.ToothRecord.toothAxis.Inverse;

        var targetRot = dragStartInfo.newLocalRotation;

        if (dragStartNormal != Vector3d.Zero && hit.normal != dragStartNormal)
        {
            // The normals are taken into tooth-axis space, where targetRot is kept, as PlaceAttach
            // does with the rotation it builds from the normal.
            var axisRot = toothAxis.ExtractRotation();
            targetRot = Quaterniond.FromToRotation(axisRot * dragStartNormal, axisRot * hit.normal) * targetRot;
        }

        // The stored offset along the attachment's own z axis is applied again after rotation, so
        // an offset set through CreateOffsetCommand survives dragging. With d = 0.3, the
        // attachment sits 0.3 from the hit point along its rotated z axis.
        var d = draggedAttach.AttachmentRecord.attachDeltaTranslate.z;
        
        var targetLocalPos = toothAxis.Multiply3x4(ref hit.localHit) + targetRot * new Vector3d(0, 0, d);

        dragMoveInfo.newLocalPosition = targetLocalPos;
        dragMoveInfo.newLocalRotation = targetRot;

        // A command is sent on every accepted move, and the invoker's task is not awaited.
        CommandInvoker.InvokeCommand(new AttachMoveCommand(dragMoveInfo)).Forget();

    }

    /// <summary>
    /// Indexes 0, 1 and 2 select width, height and depth in CreateScaleCommand.
    /// </summary>
    private ICommand OnFirstRangeChanged(TalmeroNumericVM _, float newValue, float oldValue)
    {
        return CreateScaleCommand(_, newValue, oldValue, 0);
    }

    private ICommand OnOffsetChanged(TalmeroNumericVM _, float newValue, float oldValue)
    {
        return CreateOffsetCommand(_, newValue, oldValue);
    }

    /// <summary>
    /// Binding happens only when the model changes, so passing the same model again adds no
    /// duplicate list items.
    /// </summary>
    public void SetViewModel(AttachmentListViewModel viewModel)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(StringTable.GetString24());
        }

        if (listViewModel != viewModel)
        {
            listViewModel = viewModel;
            BindViewModel();
        }
    }

    /// <summary>
    /// Places the cursor at the hit point, facing out along the world-space surface normal, with
    /// its up axis +Y for upper teeth and -Y for lower ones. It is hidden over existing
    /// attachments, over objects that map to no tooth, or when the ray misses the tooth's own mesh.
    /// If the raycast hits nothing at all, the cursor keeps its last state.
    /// </summary>
    private void UpdateCursor()
    {
        if (!HasCursorMesh)
        {
            return;
        }

        TalmeroViewHitInfo viewHit = default;
        TalmeroHitInfo hit = default;
        
        if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHit, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
        {
            return;
        }
        
        if (TalmeroPhysics.Raycast(out hit, float.MaxValue, ToothLayerMask))
        {
            if (selection.CurrentModel.FindAttachmentByObject(hit.renderObject) != null)
            {
                HideCursor();
                return;
            }

            ToothId toothId = selection.CurrentModel.FindToothId(hit.renderObject);

            if (toothId.Invalid)
            {
                HideCursor();
                return;
            }

            MeshRenderObject meshRenderObject = (hit.renderObject as MeshRenderObject);

            var ray = TalmeroPhysics.GetMouseRay();

            if (!IsHitOnToothMesh(toothId, meshRenderObject, (Ray3d)ray))
            {
                HideCursor();
                return;
            }

            ShowCursor();

            var localToWorld = meshRenderObject.LocalToWorld;

            // hit.normal is in the object's local space, so it is taken to world space with
            // LocalToWorld and normalised again, since that matrix may scale.
            var worldNormal = localToWorld.MultiplyVector(ref hit.normal).Normalized;

            cursorObject.Position = hit.worldHit;
            cursorObject.Rotation = Quaterniond.LookRotation(worldNormal, toothId.IsUpper ? Vector3d.AxisY : Vector3d.AxisYm);
        }
    }

    public void DisableToothInput()
    {
        if (listViewModel == null)
        {
            return;
        }

        if (inputActive == false)
        {
            return;
        }

        inputActive = false;
        selection = null;
        ClearAttachPreview();
        TalmeroInput.DeactivateInputHandler(StringTable.GetString25());
    }

    /// <summary>
    /// Starts a possible drag when the press lands on an existing attachment; actual movement waits
    /// for the threshold in DragAttach. Both move infos are filled from the record at press time.
    /// </summary>
    private void BeginDrag()
    {
        if (draggedAttach != null)
        {
            return;
        }

        TalmeroViewHitInfo viewHit = default;
        TalmeroHitInfo hit = default;

        if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHit, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
        {
            return;
        }
        
        if (TalmeroPhysics.Raycast(out hit, float.MaxValue, ToothLayerMask) == false)
        {
            return;
        }

        ToothRenderData ai = selection.CurrentModel.FindAttachmentByObject(hit.renderObject);

        if (ai == null)
        {
            return;
        }

        draggedAttach = ai;
        dragStarted = false;
        dragStartScreenPos = TalmeroPhysics.GetMouseScreenPos();
        dragStartInfo = CreateMoveInfo(ai);
        dragMoveInfo = CreateMoveInfo(ai);
        // Rotation deltas are zeroed for the drag, while position and rotation are worked out
        // again on each move.
        dragMoveInfo.newDeltaRotate = Vector3d.Zero;
        
        // Attachment colliders are switched off during the drag so the tooth-layer raycasts in
        // DragAttach can land on the tooth beneath; EndDrag switches them back on.
        foreach (var t in selection.CurrentModel.AttachmentList)
        {
            if (t.Mesh != null)
            {
                t.Mesh.SetUseCollider(false, true);
            }
        }
    }

    public void EnableAttachInput()
    {
        if (listViewModel == null)
        {
            return;
        }

        if (inputActive)
        {
            return;
        }

        inputActive = true;
        // The press and pointer-move callbacks are registered before a handler is activated; the
        // display captured next is what all of those callbacks query.
        TalmeroInput.SetInputActions(StringTable.GetString26(), OnInputButton, OnInputPress, null, OnPointerMove);
        selection = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display;
        TalmeroInput.ActivateInputHandler(StringTable.GetString27());
    }

    /// <summary>
    /// On a press with no type chosen, only a drag can start. With a type chosen and the cursor on
    /// a tooth, a new attachment is placed; otherwise a drag is tried. A release always ends any
    /// drag.
    /// </summary>
    private void OnInputPress(int key, TalmeroInputStatus status, Vector2i mousePos)
    {
        if (IsInputInactive())
        {
            return;
        }

        if (status == TalmeroInputStatus.Down)
        {
            if (!HasCursorMesh)
            {
                BeginDrag();
                return;
            }

            if (IsCursorVisible)
            {
                PlaceAttach();
                return;
            }

            BeginDrag();
            return;
        }

        if (status == TalmeroInputStatus.Up)
        {
            EndDrag();
            return;
        }
    }

    public void DisableMoveInput()
    {
        if (listViewModel == null)
        {
            return;
        }

        if (inputActive == false)
        {
            return;
        }

        inputActive = false;
        selection = null;
        ClearAttachPreview();
        TalmeroInput.DeactivateInputHandler(StringTable.GetString28());
    }

    /// <summary>
    /// Checks that a hit really lies on the tooth's stored mesh. If the hit object renders that
    /// mesh, the answer comes at once; otherwise the world ray is moved into the object's local
    /// space and cast against the stored mesh. A tooth with no entry in teethData, or a hit object
    /// that is not a MeshRenderObject, gives false.
    /// </summary>
    private bool IsHitOnToothMesh(ToothId toothId, MeshRenderObject renderObject, Ray3d ray)
    {
        if (renderObject == null)
        {
            return false;
        }

        var w2l = renderObject.WorldToLocal;

        IMesh mesh =  selection.CurrentModel.stepInfo.MeshInfo.teethData.TryGetValue(toothId, out var v) ? v : null;

        if (mesh == null)
        {
            return false;
        }

        if (mesh == renderObject.Mesh)
        {
            return true;
        }

        // The direction uses MultiplyVector, which ignores translation, while the origin uses the
        // full transform.
        var localDir = w2l.MultiplyVector(ref ray.direction).Normalized;
        var localOrigin = w2l.Multiply(ref ray.origin);

        ray = new Ray3d(localOrigin, localDir, false);

        MeshRaycastInfo raycastInfo = default;

        if (mesh.Raycast(ray, out raycastInfo, double.MaxValue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Custom is not offered in the list; every other type becomes an entry whose toggle click goes
    /// through CreateToggleCommand.
    /// </summary>
    private void AddAttachmentItem(AttachType type)
    {
        if (type == AttachType.Custom)
        {
            return;
        }

        AttachSource source = AttachManager.ConvertAttachSource(type);
        string name = AttachManager.ConvertAttachName(type);
        
        AttachmentViewModel item = new AttachmentViewModel(type, source, name);
        
        item.SelectToggle.clickCommandFuncWithToggle = CreateToggleCommand;
        
        listViewModel.Attachments.Add(item);
    }

    /// <summary>
    /// Copies all five transform values from the attachment record, so a command built from it
    /// changes nothing until some fields are overwritten.
    /// </summary>
    private AttachMoveInfo CreateMoveInfo(ToothRenderData renderData)
    {
        return new AttachMoveInfo()
        {
            attachRenderInfo = renderData,
            newLocalPosition = renderData.AttachmentRecord.attachLocalPosition,
            newLocalRotation = renderData.AttachmentRecord.attachLocalRotation,
            newScale = renderData.AttachmentRecord.attachLocalScale,
            newDeltaRotate = renderData.AttachmentRecord.attachDeltaRotate,
            newDeltaTranslate = renderData.AttachmentRecord.attachDeltaTranslate
        };
    }

    private ICommand OnThirdRangeChanged(TalmeroNumericVM _, float newValue, float oldValue)
    {
        return CreateScaleCommand(_, newValue, oldValue, 2);
    }

    private void OnInputButton(int key, TalmeroInputStatus status)
    {
        if (IsInputInactive())
        {
            return;
        }
    }

    /// <summary>
    /// The cursor mesh is non-null only between ShowAttachPreview and the next ClearAttachPreview,
    /// that is, while a type is chosen.
    /// </summary>
    private bool HasCursorMesh => cursorObject != null && cursorObject.Mesh != null;

    private ICommand OnSecondRangeChanged(TalmeroNumericVM _, float newValue, float oldValue)
    {
        return CreateScaleCommand(_, newValue, oldValue, 1);
    }

    /// <summary>
    /// The cursor and preview are created together, so a null cursor means there is nothing to
    /// clear. Setting the cursor mesh to null also makes HasCursorMesh false, which sends the next
    /// press to BeginDrag.
    /// </summary>
    private void ClearAttachPreview()
    {
        if (cursorObject == null)
        {
            return;
        }

        cursorObject.SetMesh(null, true);
        cursorObject.Visible = false;

        if (previewObject == null)
        {
            return;
        }

        previewObject.SetMesh(null, true);
        previewObject.Visible = false;
    }

    /// <summary>
    /// Moves the selected attachment along its own z axis by the change in the field, not by its
    /// absolute value. Going from 0.2 to 0.5 gives a delta of 0.3: the position moves 0.3 along the
    /// rotated z axis and the stored z translation grows by 0.3, the value DragAttach later applies
    /// again.
    /// </summary>
    private ICommand CreateOffsetCommand(TalmeroNumericVM _, float newValue, float oldValue)
    {
        AttachMoveInfo? attachMoveInfo = GetSelectedMoveInfo(out TreatmentStepInfo _);

        if (attachMoveInfo == null)
        {
            return null;
        }

        TreatmentToothAttachInfo attachInfo = attachMoveInfo.Value.attachRenderInfo.AttachmentRecord;
        AttachMoveInfo info = attachMoveInfo.Value;
        double delta = newValue - oldValue;
        Vector3d offsetDir = info.newLocalRotation * Vector3d.AxisZ;

        info.newLocalPosition += offsetDir * delta;
        info.newDeltaTranslate = attachInfo.attachDeltaTranslate + new Vector3d(0d, 0d, delta);
        info.newDeltaRotate = attachInfo.attachDeltaRotate;

        return new AttachMoveCommand(info);
    }

    /// <summary>
    /// Adds an attachment of the first toggled type where the pointer hits a tooth, skipping hits
    /// on existing attachments or non-tooth objects. The target step comes from the active
    /// treatment-plan row through FindAttachStep, and the tooth must have info in that step.
    /// </summary>
    private void PlaceAttach()
    {
        TalmeroViewHitInfo viewHit = default;
        TalmeroHitInfo hit = default;

        if (TalmeroInput.IsMouseOverUI() || TalmeroPhysics.RaycastView(out viewHit, float.MaxValue, LayerUtility.GetViewLayerMask(false)))
        {
            return;
        }
        
        if (TalmeroPhysics.Raycast(out hit, float.MaxValue, ToothLayerMask) == false)
        {
            return;
        }

        if (selection.CurrentModel.FindAttachmentByObject(hit.renderObject) != null)
        {
            return;
        }

        ToothId toothId = selection.CurrentModel.FindToothId(hit.renderObject);

        if (toothId.Invalid)
        {
            return;
        }

        MeshRenderObject meshRenderObject = (hit.renderObject as MeshRenderObject);

        var ray = TalmeroPhysics.GetMouseRay();

        if (!IsHitOnToothMesh(toothId, meshRenderObject, (Ray3d)ray))
        {
            return;
        }

        AttachmentViewModel selected = null;

        foreach (AttachmentViewModel attachment in listViewModel.Attachments)
        {
            if (attachment.SelectToggle.IsOn)
            {
                selected = attachment;
                break;
            }
        }

        if (selected == null)
        {
            return;
        }

        var viewModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>().GetActiveRow();

        if (viewModel == null)
        {
            return;
        }

        TreatmentStepInfo treatmentStepInfo = TreatmentPlanHelper.FindAttachStep(viewModel.StepInfo.Staging.stepList);

        if (treatmentStepInfo == null || !treatmentStepInfo.infoContainers.TryGetValue(toothId, out TreatmentToothInfo toothInfo))
        {
            return;
        }
        
        // Position and rotation are expressed in the tooth-axis frame. The rotation faces along
        // the hit normal, with +Y up for upper teeth and -Y for lower ones, and then takes on the
        // axis rotation. New attachments start at unit scale.
        var toothAxis = toothInfo.toothAxis.Inverse;

        var localPos = toothAxis.Multiply3x4(ref hit.localHit);

        var localRot = Quaterniond.LookRotation(hit.normal, toothId.IsUpper ? Vector3d.AxisY : Vector3d.AxisYm);

        localRot = toothAxis.ExtractRotation() * localRot;

        CommandInvoker.InvokeCommand(new AttachEditCommand(new AttachAddInfo()
        {
            toothId = toothId,
            attachSource = selected.AttachSource,
            attachName = selected.Label,
            localPosition = localPos,
            localRotation = localRot,
            localScale = Vector3d.One
        })).Forget();

        // After placing, all toggles are turned off and the preview is cleared, so one click adds
        // one attachment.
        ResetAttachmentToggles();
    }

    private void ResetAttachmentToggles()
    {
        foreach (AttachmentViewModel attachment in listViewModel.AttachmentItems)
        {
            attachment.SelectToggle.IsOn = false;
        }

        ClearAttachPreview();
    }

    /// <summary>
    /// A move either updates the placement cursor or, while an attachment is held, drags it; never
    /// both.
    /// </summary>
    private void OnPointerMove(Vector2i prevPos, Vector2i currPos)
    {
        if (IsInputInactive())
        {
            return;
        }

        if (draggedAttach == null)
        {
            UpdateCursor();
            return;
        }

        DragAttach();
    }

    private void ShowCursor()
    {
        if (cursorObject == null)
        {
            return;
        }

        if (cursorObject.Mesh == null)
        {
            return;
        }

        cursorObject.Visible = true;
    }

    /// <summary>
    /// With no current model the mask is -1, with all bits set, so raycasts are not limited to one
    /// layer. Otherwise only the model's render layer is used; layer 8, for example, gives 256.
    /// </summary>
    private int ToothLayerMask
    {
        get
        {
            if (selection?.CurrentModel == null)
            {
                return -1;
            }

            return 1 << selection.CurrentModel.RenderLayer;
        }
    }

    private bool IsInputInactive()
    {
        if(selection == null)
        {
            return true;
        }
        
        if(inputActive == false)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Returns a value only in attach selection mode, and only for the first selected attachment;
    /// stepInfo is always set to null here.
    /// </summary>
    private AttachMoveInfo? GetSelectedMoveInfo(out TreatmentStepInfo stepInfo)
    {
        stepInfo = null;

        OrthoSession session = SingletonBase<OrthoSessionManager>.Instance.GetFirst();

        if (session.Display.Mode != ToothSelector.SelectMode.Attach)
        {
            return null;
        }

        ToothRenderData ai = session.Display.SelectedAttachments.FirstOrDefault();

        if (ai == null)
        {
            return null;
        }

        return new AttachMoveInfo()
        {
            attachRenderInfo = ai,
            newLocalPosition = ai.AttachmentRecord.attachLocalPosition,
            newLocalRotation = ai.AttachmentRecord.attachLocalRotation,
            newScale = ai.AttachmentRecord.attachLocalScale,
            newDeltaRotate = ai.AttachmentRecord.attachDeltaRotate,
            newDeltaTranslate = ai.AttachmentRecord.attachDeltaTranslate
        };
    }

    /// <summary>
    /// Follows the same pattern as EnableAttachInput with the same callbacks; only the handler name
    /// differs.
    /// </summary>
    public void EnableMoveInput()
    {
        if (listViewModel == null)
        {
            return;
        }

        if (inputActive)
        {
            return;
        }

        inputActive = true;
        TalmeroInput.SetInputActions(StringTable.GetString28(), OnInputButton, OnInputPress, null, OnPointerMove);
        selection = SingletonBase<OrthoSessionManager>.Instance.GetFirst().Display;
        TalmeroInput.ActivateInputHandler(StringTable.GetString28());
    }

    /// <summary>
    /// Same rules as SetViewModel: null throws, and only a different model is bound.
    /// </summary>
    public void AssignViewModel(AttachmentListViewModel viewModel)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(StringTable.GetString29());
        }

        if (listViewModel != viewModel)
        {
            listViewModel = viewModel;
            BindViewModel();
        }
    }

    /// <summary>
    /// Restores the attachment colliders switched off in BeginDrag and clears the drag state; a
    /// release with no drag in progress does nothing.
    /// </summary>
    private void EndDrag()
    {
        if (draggedAttach == null)
        {
            return;
        }

        foreach (var t in selection.CurrentModel.AttachmentList)
        {
            if (t.Mesh != null)
            {
                t.Mesh.SetUseCollider(true, true);
            }
        }

        draggedAttach = null;
        dragStarted = false;
    }
}
