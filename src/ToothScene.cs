/*
 * Builds and manages a render-node hierarchy for upper and lower dental models: per-tooth meshes,
 * optional CBCT bone and unerupted-teeth meshes, and growable pools of attachment and pontic
 * meshes. BuildScene must run first, because it creates the root, jaw and teeth container nodes
 * that CreateTooth, visibility and container lookups depend on. Each tooth, attachment and pontic
 * has a selection state kept in a dictionary. Changing a state goes through a setter that stores
 * it and then picks a material from MaterialFactory. The scene also answers picking queries by
 * mapping a clicked render object back to its tooth or attachment, and it computes world-space
 * bounds over the meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using Talmero.App;
using Talmero.Render;
using Talmero.App.Logic;
using Localization;
using AxisAlignedBox3d = Talmero.Core.AxisAlignedBox3d;

public class ToothScene : IDisposable
{
        
    /// <summary>
    /// Factory for every render object in the scene; the tree created through it is destroyed in
    /// Dispose.
    /// </summary>
    private RenderHandler renderHandler;
        
    /// <summary>
    /// Layer index derived from the TalmeroLayer in BuildScene and applied to every object created
    /// afterwards.
    /// </summary>
    public int RenderLayer;
    /// <summary>
    /// View used by RefreshToothMaterial when it picks tooth materials, so callers should set it
    /// before refreshing.
    /// </summary>
    public ViewType CurrentView;
    /// <summary>
    /// Set from outside; while null, ApplyModelVisibility hides the root and FindAttachmentByObject
    /// finds nothing.
    /// </summary>
    public TreatmentStepInfo stepInfo;

    private RenderObject sellafenRootNode;
    private RenderObject upperModelNode;
    private RenderObject lowerModelNode;
    private RenderObject upperTeethNode;
    private RenderObject lowerTeethNode;
    private MeshRenderObject upperToothRenderMesh;
    private MeshRenderObject upperCbctRenderBoneMesh;
    private MeshRenderObject upperCbctUneruptedTeethMesh;
    private MeshRenderObject lowerToothRenderMesh;
    private MeshRenderObject lowerCbctRenderBoneMesh;
    private MeshRenderObject lowerCbctUneruptedTeethMesh;

    /// <summary>
    /// Selection state per tooth, keyed by the same ids as toothRenderObjectMap; AssignToothState
    /// ignores ids that are not already here.
    /// </summary>
    private Dictionary<ToothId, MeshSelectState> toothRenderMap = new Dictionary<ToothId, MeshSelectState>();
    private Dictionary<ToothRenderData, MeshSelectState> attachPointRenderMap = new Dictionary<ToothRenderData, MeshSelectState>();
    private Dictionary<PonticRenderData, MeshSelectState> ponticRenderMap = new Dictionary<PonticRenderData, MeshSelectState>();
        
    /// <summary>
    /// One hidden mesh object per tooth, parented under the upper or lower teeth node;
    /// teethAuxDataMap holds an optional child object per tooth that shares the tooth's material.
    /// </summary>
    private Dictionary<ToothId, MeshRenderObject> toothRenderObjectMap = new Dictionary<ToothId, MeshRenderObject>();
    private Dictionary<ToothId, MeshRenderObject> teethAuxDataMap = new Dictionary<ToothId, MeshRenderObject>();

    /// <summary>
    /// Pools grown on demand by ResolveAttachment and ResolvePontic; entries are hidden and cleared
    /// for reuse, never removed.
    /// </summary>
    private List<ToothRenderData> attachPointList = new List<ToothRenderData>();
    private List<PonticRenderData> ponticList = new List<PonticRenderData>();

    public ToothScene(RenderHandler renderHandler)
    {
        this.renderHandler = renderHandler;
    }

    /// <summary>
    /// Exposes the whole pool, including hidden entries whose records were cleared by
    /// ResetAttachments.
    /// </summary>
    public IReadOnlyList<ToothRenderData> AttachmentList => attachPointList;

    public IReadOnlyList<PonticRenderData> PonticList => ponticList;

    public RenderObject RootNode => sellafenRootNode;

    public RenderObject UpperGroup => upperModelNode;
    public RenderObject LowerGroup => lowerModelNode;

    public RenderObject UpperToothContainer => upperTeethNode;
    public RenderObject LowerToothContainer => lowerTeethNode;

    public void BuildScene(SellafenOrthoData orthoData, string rootName, TalmeroLayer talmeroLayer) {
        // The scene is built once per instance; Dispose nulls the root, which lets BuildScene run
        // again.
        if (sellafenRootNode != null) {
            return;
        }

        RenderLayer = LayerUtility.GetLayer(talmeroLayer);
        // Root and jaw nodes start hidden; ApplyModelVisibility later shows them based on stepInfo
        // and the model flags.
        sellafenRootNode = renderHandler.CreateObject<EmptyObject>(rootName);
        sellafenRootNode.Visible = false;
        upperModelNode = renderHandler.CreateObject<EmptyObject>(EncodedStrings.GetString109(), sellafenRootNode);
        upperModelNode.Visible = false;
        lowerModelNode = renderHandler.CreateObject<EmptyObject>(EncodedStrings.GetString110(), sellafenRootNode);
        lowerModelNode.Visible = false;
        upperTeethNode = renderHandler.CreateObject<EmptyObject>(EncodedStrings.GetString111(), upperModelNode);
        lowerTeethNode = renderHandler.CreateObject<EmptyObject>(EncodedStrings.GetString112(), lowerModelNode);

        // Collider auto-update is set through SetColliderAutoUpdate(false, true) on the combined
        // jaw meshes, which start hidden like the rest.
        upperToothRenderMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString113(), upperTeethNode);
        upperToothRenderMesh.SetColliderAutoUpdate(false, true);
        upperToothRenderMesh.Visible = false;
        lowerToothRenderMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString113(), lowerTeethNode);
        lowerToothRenderMesh.SetColliderAutoUpdate(false, true);
        lowerToothRenderMesh.Visible = false;

        var cbct = orthoData.cbctData;
        if (cbct != null) {
            // CBCT meshes are parented to the jaw model nodes, not the teeth nodes, so they follow
            // the jaw but are left out of ToggleToothVisibility.
            upperCbctRenderBoneMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString114(), upperModelNode);
            upperCbctRenderBoneMesh.Visible = false;
            lowerCbctRenderBoneMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString114(), lowerModelNode);
            lowerCbctRenderBoneMesh.Visible = false;
            upperCbctUneruptedTeethMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString115(), upperModelNode);
            upperCbctUneruptedTeethMesh.Visible = false;
            lowerCbctUneruptedTeethMesh = renderHandler.CreateObject<MeshRenderObject>(EncodedStrings.GetString115(), lowerModelNode);
            lowerCbctUneruptedTeethMesh.Visible = false;

            var scale = Vector3d.One;
            var upperInverse = Matrix4x4d.TRS(ref cbct.upperPosition, ref cbct.upperRotation, ref scale).Inverse;
            // The scale is passed by ref, so it is reset to unit scale before the second TRS call
            // in case the first changed the argument.
            scale = Vector3d.One;
            var lowerInverse = Matrix4x4d.TRS(ref cbct.lowerPosition, ref cbct.lowerRotation, ref scale).Inverse;

            // Each CBCT mesh is given the inverse of the jaw's CBCT position and rotation as its
            // local pose, so bone and unerupted teeth share the same transform per jaw.
            upperCbctRenderBoneMesh.SetLocalPositionAndRotation(upperInverse.ExtractPosition(), upperInverse.ExtractRotation());
            lowerCbctRenderBoneMesh.SetLocalPositionAndRotation(lowerInverse.ExtractPosition(), lowerInverse.ExtractRotation());
            upperCbctRenderBoneMesh.SetMesh(cbct.upperRenderBone, true);
            lowerCbctRenderBoneMesh.SetMesh(cbct.lowerRenderBone, true);

            upperCbctUneruptedTeethMesh.SetLocalPositionAndRotation(upperInverse.ExtractPosition(), upperInverse.ExtractRotation());
            lowerCbctUneruptedTeethMesh.SetLocalPositionAndRotation(lowerInverse.ExtractPosition(), lowerInverse.ExtractRotation());
            upperCbctUneruptedTeethMesh.SetMesh(cbct.upperUneruptedTeeth, true);
            lowerCbctUneruptedTeethMesh.SetMesh(cbct.lowerUneruptedTeeth, true);
        }

        // Every permanent tooth gets a hidden mesh object up front, so later lookups by tooth id
        // find an entry.
        foreach (var toothId in ToothId.permanentToothIdOrderedList) {
            CreateTooth(toothId);
        }

        // Applied last so that every node created above gets the layer; objects created later set
        // their layer themselves.
        sellafenRootNode.SetLayerRecursively(RenderLayer);
    }

    /// <summary>
    /// RenderObject: Teeth
    /// </summary>
    public MeshRenderObject CreateTooth(ToothId toothId) {
        // Idempotent: an existing tooth object is returned unchanged; a new one is hidden, placed
        // by IsUpper and starts in the Normal state.
        if (!toothRenderObjectMap.TryGetValue(toothId, out var t)) {
            var c = toothId.IsUpper ? upperTeethNode : lowerTeethNode;
            t = renderHandler.CreateObject<MeshRenderObject>($"Tooth {toothId}", c);
            t.Visible = false;
            toothRenderObjectMap[toothId] = t;
            toothRenderMap[toothId] = MeshSelectState.Normal;
        }
            
        return t;
    }
        
    public MeshRenderObject GetOrCreateChildMesh(ToothId toothId) {
            
        MeshRenderObject t = null;
        // Returns null when the tooth has no mesh object, so a child is only ever created under an
        // existing tooth.
        if (!toothRenderObjectMap.TryGetValue(toothId, out t)) {
            return null;
        }
            
        MeshRenderObject ta;
        if (!teethAuxDataMap.TryGetValue(toothId, out ta)) {
            ta = renderHandler.CreateObject<MeshRenderObject>($"ToothAux {toothId}", t);
            // Set directly because this child can be created after BuildScene's recursive layer
            // pass.
            ta.SetLayer(RenderLayer);
            teethAuxDataMap[toothId] = ta;
        }
            
        return ta;
    }

    /// <summary>
    /// Affects only per-tooth objects and their children; the jaw meshes, CBCT meshes, attachments
    /// and pontics keep their visibility.
    /// </summary>
    public void ToggleToothVisibility(bool visible) {
        foreach (var x in toothRenderObjectMap.Values) {
            x.Visible = visible;
        }

        foreach (var x in teethAuxDataMap.Values) {
            x.Visible = visible;
        }
    }
        
    /// <summary>
    /// Grows box by the world-space corners of the mesh's local bounding box; objects without a
    /// mesh are skipped.
    /// </summary>
    private static void ResizeBoundingBox(ref AxisAlignedBox3d box, MeshRenderObject meshRenderObject) {
            
        if (meshRenderObject == null || meshRenderObject.Mesh == null) {
            return;
        }
            
        var m = meshRenderObject.Mesh.GetBoundingBox();
        var tr = meshRenderObject.LocalToWorld;
        // All eight corners are needed because a rotated local box is no longer axis aligned: a
        // unit cube turned 45 degrees about z has corners reaching x = ±0.707 instead of ±0.5.
        for (var i = 0; i < 8; i++) {
            var corner = m.Corner(i);
            var v = tr.Multiply3x4(ref corner);
            box.Contain(ref v);
        }
    }
        
    public AxisAlignedBox3d CalculateBounds(bool is_ti) {

        // Starts empty, so if no object has a mesh the empty box is returned.
        var box = Talmero.Core.AxisAlignedBox3d.Empty;
            
        foreach (var x in toothRenderObjectMap.Values) {
            ResizeBoundingBox(ref box, x);
        }
            
        foreach (var x in teethAuxDataMap.Values) {
            ResizeBoundingBox(ref box, x);
        }
            
        ResizeBoundingBox(ref box, upperToothRenderMesh);
        ResizeBoundingBox(ref box, lowerToothRenderMesh);

        // CBCT meshes count only when is_ti is set; when there is no CBCT data those fields are
        // null and ResizeBoundingBox skips them.
        if (is_ti)
        {
            ResizeBoundingBox(ref box, upperCbctRenderBoneMesh);
            ResizeBoundingBox(ref box, lowerCbctRenderBoneMesh);

            ResizeBoundingBox(ref box, upperCbctUneruptedTeethMesh);
            ResizeBoundingBox(ref box, lowerCbctUneruptedTeethMesh);
        }
        return box;
    }
        
    /// <summary>
    /// Linear scan over both tooth maps; a hit on a tooth's child object returns that tooth's id,
    /// and anything unknown or null yields InvalidID.
    /// </summary>
    public ToothId FindToothId(RenderObject renderObject) {
            
        if (renderObject == null) {
            return ToothId.InvalidID;
        }

        foreach (var e in toothRenderObjectMap) {
            if (e.Value == renderObject) {
                return e.Key;
            }
        }
            
        foreach (var e in teethAuxDataMap) {
            if (e.Value == renderObject) {
                return e.Key;
            }
        }

        return ToothId.InvalidID;
    }

    public void AssignToothState(ToothId toothId, MeshSelectState state) {

        // Only teeth registered by CreateTooth can change state; unknown ids are ignored without
        // error.
        if (!toothRenderMap.ContainsKey(toothId)) {
            return;
        }

        toothRenderMap[toothId] = state;
        RefreshToothMaterial(toothId);
    }
        
    public void RefreshToothMaterial(ToothId toothId) {
        ApplyToothMaterial(toothId, CurrentView);
    }
        
    /// <summary>
    /// The same material goes to the tooth object and its child, if one exists; a state outside the
    /// three cases leaves the material null and passes that on.
    /// </summary>
    public void ApplyToothMaterial(ToothId toothId, ViewType viewType) {

        if (!toothRenderMap.TryGetValue(toothId, out var state)) {
            return;
        }
            
        MaterialObject material = null;
        switch (state) {
            case MeshSelectState.Normal:
                material = MaterialFactory.CreateMaterialForView(MaterialType.ToothNormal, viewType, 0);
                break;
            case MeshSelectState.Hover:
                material = MaterialFactory.CreateMaterialForView(MaterialType.ToothHover, viewType, 0);
                break;
            case MeshSelectState.Selected:
                material = MaterialFactory.CreateMaterialForView(MaterialType.ToothSelected, viewType, 0);
                break;
        }
            
        if (toothRenderObjectMap.TryGetValue(toothId, out var tm)) {
            tm.SetMaterial(material);
        }
        if (teethAuxDataMap.TryGetValue(toothId, out var tam))
        {
            tam.SetMaterial(material);
        }
    }

    /// <summary>
    /// Like AssignToothState, only pool entries created by ResolveAttachment are accepted.
    /// </summary>
    public void SetAttachmentSelection(ToothRenderData point, MeshSelectState state) {

        if (!attachPointRenderMap.ContainsKey(point)) {
            return;
        }
            
        attachPointRenderMap[point] = state;
        UpdateAttachmentMaterial(point);
    }
        
    public void UpdateAttachmentMaterial(ToothRenderData point) {

        // Checked first because Dictionary.TryGetValue throws on a null key.
        if (point == null) {
            return;
        }
            
        if (!attachPointRenderMap.TryGetValue(point, out var state)) {
            return;
        }
            
        MaterialObject material = null;
        switch (state) {
            case MeshSelectState.Normal:
                // Attachment materials also depend on the attachment record, so a point whose
                // record was cleared is passed a null record here.
                material = MaterialFactory.CreateAttachMaterial(MaterialType.AttachNormal, point.AttachmentRecord, 0);
                break;
            case MeshSelectState.Hover:
                material = MaterialFactory.CreateAttachMaterial(MaterialType.AttachHover, point.AttachmentRecord, 0);
                break;
            case MeshSelectState.Selected:
                material = MaterialFactory.CreateAttachMaterial(MaterialType.AttachSelected, point.AttachmentRecord, 0);
                break;
        }
            
        point.Mesh.SetMaterial(material);
    }

    public void SetPonticState(PonticRenderData pontic, MeshSelectState state) {

        if (!ponticRenderMap.ContainsKey(pontic)) {
            return;
        }
            
        ponticRenderMap[pontic] = state;
        UpdatePonticMaterial(pontic);
    }
        
    /// <summary>
    /// Mirrors UpdateAttachmentMaterial, except the pontic material depends only on the state.
    /// </summary>
    public void UpdatePonticMaterial(PonticRenderData pontic) {
            
        if (pontic == null) {
            return;
        }
            
        if (!ponticRenderMap.TryGetValue(pontic, out var state)) {
            return;
        }
            
        MaterialObject material = null;
        switch (state) {
            case MeshSelectState.Normal:
                material = MaterialFactory.CreateMaterialObject(MaterialType.PonticNormal, 0);
                break;
            case MeshSelectState.Hover:
                material = MaterialFactory.CreateMaterialObject(MaterialType.PonticHover, 0);
                break;
            case MeshSelectState.Selected:
                material = MaterialFactory.CreateMaterialObject(MaterialType.PonticSelected, 0);
                break;
        }
            
        pontic.Mesh.SetMaterial(material);
    }

    public void ResetSelectionStates() {
        // Keys are copied to a list first so the loop never enumerates a dictionary it is writing
        // to.
        foreach (var toothId in toothRenderMap.Keys.ToList()) {
            toothRenderMap[toothId] = MeshSelectState.Normal;
            RefreshToothMaterial(toothId);
        }

        foreach (var point in attachPointRenderMap.Keys.ToList()) {
            attachPointRenderMap[point] = MeshSelectState.Normal;
            UpdateAttachmentMaterial(point);
        }

        foreach (var pontic in ponticRenderMap.Keys.ToList()) {
            ponticRenderMap[pontic] = MeshSelectState.Normal;
            UpdatePonticMaterial(pontic);
        }
    }

    public void ApplyModelVisibility(ModelType modelType) {
        // The root shows only once stepInfo is set, so flags alone cannot show a model with no
        // step loaded.
        sellafenRootNode.Visible = stepInfo != null;
        upperModelNode.Visible = modelType.HasFlag(ModelType.Upper);
        lowerModelNode.Visible = modelType.HasFlag(ModelType.Lower);
    }
                
    /// <summary>
    /// Any value other than exactly Upper, including combined flags, resolves to the lower teeth
    /// node.
    /// </summary>
    public RenderObject ResolveContainer(ModelType modelType) {
        return (modelType == ModelType.Upper ? upperTeethNode : lowerTeethNode);
    }
        
    /// <summary>
    /// Only exact Upper or Lower match; combined flags return null, as do the CBCT getters below
    /// when BuildScene had no CBCT data.
    /// </summary>
    public MeshRenderObject SelectJawMesh(ModelType modelType) {
        if (modelType == ModelType.Upper)
            return upperToothRenderMesh;
        if (modelType == ModelType.Lower)
            return lowerToothRenderMesh;
        return null;
    }
    public MeshRenderObject GetUneruptedMesh(ModelType modelType) {
        if (modelType == ModelType.Upper)
            return upperCbctUneruptedTeethMesh;
        if (modelType == ModelType.Lower)
            return lowerCbctUneruptedTeethMesh;
        return null;
    }
    public MeshRenderObject SelectCbctMesh(ModelType modelType) {
        if (modelType == ModelType.Upper)
            return upperCbctRenderBoneMesh;
        if (modelType == ModelType.Lower)
            return lowerCbctRenderBoneMesh;
        return null;
    }

    public ToothRenderData FindAttachmentByObject(RenderObject renderObject) {
        // With no step loaded no attachment counts as pickable, even if a pooled mesh matches.
        if (renderObject == null || stepInfo == null) {
            return null;
        }

        foreach (var pnt in attachPointList) {
            if (pnt.Mesh == renderObject) {
                return pnt;
            }
        }

        return null;
    }

    public ToothRenderData FindAttachmentByInfo(TreatmentToothAttachInfo attachInfo) {
        if (attachInfo == null) {
            return null;
        }

        // Matches by reference to the attachment record, so only a record assigned to a pool entry
        // is found.
        foreach (var pnt in attachPointList) {
            if (pnt.AttachmentRecord == attachInfo) {
                return pnt;
            }
        }

        return null;
    }

    /// <summary>
    /// Hides and clears every pooled point but keeps the objects and their state entries for reuse
    /// by ResolveAttachment.
    /// </summary>
    public void ResetAttachments() {
        foreach (var point in attachPointList) {
            point.Mesh.Visible = false;
            point.AttachmentRecord = null;
            point.ToothRecord = null;
            point.SelectedTooth = ToothId.InvalidID;
        }
    }

    public void ResetPonticNodes() {
        foreach (var pontic in ponticList) {
            pontic.Mesh.Visible = false;
            pontic.PonticRecord = null;
        }
    }
        
    /// <summary>
    /// Grows the pool until index i exists and returns that entry; for example, i = 2 on an empty
    /// pool creates Pontic0, Pontic1 and Pontic2 and returns the third.
    /// </summary>
    public PonticRenderData ResolvePontic(int i) {
        if (i < 0)
            return null;
            
        while (i >= ponticList.Count)
        {
            // Created without a parent, so the layer is set on the object directly.
            var newObj = renderHandler.CreateObject<MeshRenderObject>($"Pontic{ponticList.Count}");
            newObj.SetLayer(RenderLayer);
            var pontic = new PonticRenderData(newObj);
            ponticList.Add(pontic);
            ponticRenderMap[pontic] = MeshSelectState.Normal;
        }
            
        return ponticList[i];
    }
        
    /// <summary>
    /// Same growth rule as ResolvePontic: negative indexes return null, and new points start in the
    /// Normal state.
    /// </summary>
    public ToothRenderData ResolveAttachment(int i) {
            
        if (i < 0)
            return null;
            
        while (i >= attachPointList.Count)
        {
            var newObj = renderHandler.CreateObject<MeshRenderObject>($"AttachPoint{attachPointList.Count}");
            newObj.SetLayer(RenderLayer);
            var point = new ToothRenderData(newObj);
            attachPointList.Add(point);
            attachPointRenderMap[point] = MeshSelectState.Normal;
        }
            
        return attachPointList[i];
    }
        
    /// <summary>
    /// Destroys the root subtree and nulls the reference so BuildScene can rebuild; the
    /// dictionaries and pools are left as they are.
    /// </summary>
    public void Dispose() {
        if (sellafenRootNode != null)
        {
            sellafenRootNode.DestroyNode();
            sellafenRootNode = null;
        }

        stepInfo = null;
    }
        
}
