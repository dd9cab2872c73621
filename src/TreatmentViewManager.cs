/*
 * Keeps a list of ToothScene viewports that draw treatment steps, plus a cache of gingiva mesh
 * deformations for each step and jaw. Loading, either synchronous or async, walks every plan,
 * stage and step once. Origin and ExtractionTooth steps get their own deformation. Other steps
 * reuse the previous step's deformation, and reference counts track how many entries share one.
 * Slots must be added before a step can be shown, and step or view changes do nothing until
 * loading has finished. Showing a step reshapes the gum meshes with the step's tooth transforms,
 * then rebuilds teeth, attachments, pontics, bone, unerupted teeth and collision colours from the
 * ViewType flags, and raises events.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Localization;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

/// <summary>
/// Owns the scenes in _dental_views and every deformation held in the two gum dictionaries; Dispose
/// frees them.
/// </summary>
public class TreatmentViewManager : IDisposable
{
    /// <summary>
    /// Reported through ScreenLayerChanged: Jaw after the groups move to the shared Upper/Lower
    /// layers, Screen after they move to the slot's own render layer.
    /// </summary>
    public enum ScreenLayerMode
    {
        Jaw = 0,
        Screen = 1,
    }

    // Data
    private readonly SellafenOrthoData _ortho_data;
    /// <summary>
    /// Null when ortho_data is null, yet DeformationInfoAll reads PlanList from it directly, so
    /// loading needs a treatment to be present.
    /// </summary>
    private readonly TreatmentData _treatment_data;
    
    // Render
    private readonly RenderHandler _screen_handler;
    
    // API
    private bool _initialized = false;
    /// <summary>
    /// Holds the last value passed to SetModelType; it starts at Both.
    /// </summary>
    private ModelType _cur_model_type = ModelType.Both;
    /// <summary>
    /// The list position is the viewport index used by every public slot method, and slot i renders
    /// on the layer given by _ViewportSlice(i).
    /// </summary>
    private readonly List<ToothScene> _dental_views = new();
    /// <summary>
    /// True only while LoadTreatmentAsync is running; it blocks both load paths from starting a
    /// second pass.
    /// </summary>
    private bool _initializing = false;
    // 回调：当 ViewType 变化时触发（参数：viewportIndex, newType）
    public event Action<int, ViewType> SlotViewChanged;

    // 回调：当任意视口被更新到某个 step 时触发（参数：index, step）
    public event Action<int, TreatmentStepInfo, ViewType> StepChanged;

    // ModelType 变更事件
    public event Action<ModelType> ModelTypeChanged;

    // 视口图层切换事件
    public event Action<int, ScreenLayerMode> ScreenLayerChanged;
    
    // Mesh Deformation for different step types
    // Dictionary是按牙列存储的。
    private Dictionary<TreatmentStepInfo, GingivaMeshDeformation> _gum_up_deformation = new();
    /// <summary>
    /// Several step keys can map to the same deformation object, because non-origin steps share the
    /// one from the step before them.
    /// </summary>
    private Dictionary<TreatmentStepInfo, GingivaMeshDeformation> _gum_low_deformation = new();
    /// <summary>
    /// Counts how many step entries, across both jaw dictionaries, point at a deformation;
    /// GumRelease disposes it when the count reaches zero.
    /// </summary>
    private Dictionary<GingivaMeshDeformation, int> _gum_refcount = new();

    /// <summary>
    /// Holds one colorizer per scene, added in AddSlotsCore and looked up again in
    /// SetUpdateRenderCollision.
    /// </summary>
    private ResourceCache _colorizers;

    public int SlotCount => _dental_views.Count;

    public ModelType CurrentModelType => _cur_model_type;
    
    public TreatmentData LoadedTreatment => _treatment_data;

    /// <summary>
    /// Builds no deformations and no slots here; LoadAndActivate or LoadTreatmentAsync must run
    /// before steps can be shown.
    /// </summary>
    public TreatmentViewManager(SellafenOrthoData ortho_data, RenderHandler default_handler)
    {
        this._ortho_data    = ortho_data;
        this._treatment_data = _ortho_data?.treatmentData;
        this._screen_handler = default_handler;
        _initialized = false;
        
        _colorizers = new ResourceCache(ortho_data);
    }

    /// <summary>
    /// Builds all deformations on the calling thread. It returns at once if loading has already
    /// finished or an async load is running.
    /// </summary>
    public void LoadAndActivate()
    {
        if (_initialized || _initializing)
            return;
        DeformationInfoAll();
        _initialized = true;
    }

    /// <summary>
    /// StartTreatment and BeginTreatment are plain aliases of LoadAndActivate.
    /// </summary>
    public void StartTreatment()
    {
        LoadAndActivate();
    }

    public void BeginTreatment()
    {
        LoadAndActivate();
    }

    /// <summary>
    /// Clearing the flag makes DeformationInfoAll run again, but entries already in the
    /// dictionaries are kept, so existing deformations are reused instead of rebuilt. If an async
    /// load is running, _initializing still makes the call return.
    /// </summary>
    public void ReloadTreatment()
    {
        _initialized = false;
        LoadAndActivate();
    }

    /// <summary>
    /// RestartTreatment and RefreshTreatment are plain aliases of ReloadTreatment.
    /// </summary>
    public void RestartTreatment()
    {
        ReloadTreatment();
    }

    public void RefreshTreatment()
    {
        ReloadTreatment();
    }

    /// <summary>
    /// The deformations are built on the task pool, then the flags are set back on the main thread.
    /// While this runs, _initializing makes LoadAndActivate and any second async load return at once,
    /// and SetStepOnSlot stays a no-op until _initialized is set.
    /// </summary>
    public async UniTask LoadTreatmentAsync()
    {
        if (_initialized || _initializing)
            return;
        _initializing = true;
        // From here on, DeformationInfoAll fills the gum dictionaries and refcounts on a task pool
        // thread.
        await TalmeroTask.SwitchToTaskPool();
        DeformationInfoAll();
        await TalmeroTask.SwitchToMainThread();
        _initialized = true;
        _initializing = false;
    }

    /// <summary>
    /// Only clears _initialized. A load that is already running keeps _initializing set, so this
    /// returns without a second pass.
    /// </summary>
    public async UniTask ReloadTreatmentAsync()
    {
        _initialized = false;
        await LoadTreatmentAsync();
    }
    
    /// <summary>
    /// lastStep resets to null at the start of each stage, so a stage's first step can only get a
    /// deformation by being Origin or ExtractionTooth. Example for one stage with steps A (Origin),
    /// B, C: A creates D1 with count 1, B maps to D1 (count 2), and C maps to D1 through B's entry
    /// (count 3). This happens once for Upper and once for Lower.
    /// </summary>
    private void DeformationInfoAll()
    {
        var treatmentInfo = _treatment_data;
        foreach (var plans in treatmentInfo.PlanList)
        {
            foreach (var stages in plans.stageList)
            {
                TreatmentStepInfo lastStep = null;
                foreach (var steps in stages.stepList)
                {
                    SetDeformationInfo(stages, steps, lastStep, ModelType.Upper);
                    SetDeformationInfo(stages, steps, lastStep, ModelType.Lower);
                    lastStep = steps;
                }
            }
        }
    }

    /// <summary>
    /// Walks the dictionary entries directly, disposing each value and its source mesh, instead of
    /// going through GumRelease. The refcounts are then cleared without being consulted.
    /// </summary>
    public void Dispose()
    {
        _colorizers.Dispose();
        foreach (var item in _dental_views)
            item.Dispose();
        _dental_views.Clear();
        
        foreach (var kvp in _gum_up_deformation)
        {
            kvp.Value.Dispose();
            kvp.Value.SourceMesh?.Dispose();
        }
        _gum_up_deformation.Clear();
        foreach (var kvp in _gum_low_deformation)
        {
            kvp.Value.Dispose();
            kvp.Value.SourceMesh?.Dispose();
        }
        _gum_low_deformation.Clear();
        _gum_refcount.Clear();
    }
    
    /// <summary>
    /// 创建Mesh Deformation
    /// 基于初始Mesh创建Deformation（而非TRS牙列Step的Mesh）
    /// </summary>
    private void SetDeformationInfo(TreatmentStagingInfo staging, TreatmentStepInfo step, TreatmentStepInfo lastStep, ModelType jaw)
    {
        var deformationDictionary = jaw == ModelType.Upper ? _gum_up_deformation : _gum_low_deformation;
        // Origin and ExtractionTooth steps get a deformation built from the base mesh. Every other
        // status points at whatever the previous step in the same stage holds.
        bool isCurTemp = step.stepStatus == TreatmentStepType.Origin;
        bool isCurTRS = step.stepStatus == TreatmentStepType.ExtractionTooth;
        
        if (isCurTemp || isCurTRS)
        {
            // An existing entry is kept, so a reload neither rebuilds it nor retains it a second
            // time.
            if (!deformationDictionary.TryGetValue(step, out var deformation))
            {
                deformation = CreateMeshDeformation(staging, step, jaw);
                deformationDictionary[step] = deformation;
                GumRetain(deformation);
            }
        }
        else
        {
            // Because each step inherits its predecessor's entry, a run of other steps all share
            // the deformation of the nearest Origin or ExtractionTooth step before them in the
            // stage.
            if (lastStep != null && deformationDictionary.TryGetValue(lastStep, out var lastStepDeformation))
            {
                // 上个阶段已经展示过当前牙列，复用上个阶段形变
                if (deformationDictionary.TryGetValue(step, out var deformation))
                {
                    // On a reload over an unchanged chain, the entry is already the same object,
                    // so the counts stay as they are. Only a different object is swapped in, and
                    // the old one is released, which may dispose it.
                    if (deformation != lastStepDeformation)
                    {
                        deformationDictionary[step] = lastStepDeformation;
                        GumRetain(lastStepDeformation);
                        GumRelease(deformation);
                    }
                }
                else
                {
                    deformationDictionary[step] = lastStepDeformation;
                    GumRetain(lastStepDeformation);
                }
            }
            else
            {
                // With no previous deformation to reuse, nothing is stored for this step and jaw.
                // Later SetUpdateRenderMesh calls for it will then find no entry.
                string lastName = lastStep != null ? lastStep.stepName : EncodedStrings.GetString94();
                TalmeroDebug.LogError(EncodedStrings.GetString95() + lastName);
            }
        }
    }

    /// <summary>创建牙龈网格形变组件</summary>
    private GingivaMeshDeformation CreateMeshDeformation(
        TreatmentStagingInfo staging, TreatmentStepInfo step, ModelType jaw)
    {
        // The mesh comes from the treatment's base mesh info, not from a posed step mesh. It
        // becomes the deformation's SourceMesh and is disposed together with it.
        var mesh = TreatmentUtils.GetGingivaMesh
            (_treatment_data.baseMeshInfo, step, jaw);

        var deformation = new GingivaMeshDeformation(mesh);

        // 设置牙齿删除范围
        var toothBoundary = LoaderHelper.GetToothInfo(
            _treatment_data.baseMeshInfo.gingivaBoundary, step.infoContainers, jaw);

        // The base vertex ids are handed to the deformation together with the tooth boundary from
        // the step's containers.
        var gumVertId = DentalModelAPI.FindModelBaseVerts(mesh, 100, 0);
        
        deformation.SetDeformationInfo(toothBoundary, gumVertId);

        // 初始化计算Mesh顶点位置
        deformation.UpdateMesh();

        // The returned deformation has already been computed once, so its SourceMesh holds valid
        // positions before any step is shown.
        return deformation;
    }

    /// <summary>
    /// The first retain stores 1, and each further retain adds 1.
    /// </summary>
    private void GumRetain(GingivaMeshDeformation deformation)
    {
        if (_gum_refcount.TryGetValue(deformation, out var count))
        {
            _gum_refcount[deformation] = count + 1;
            return;
        }
        _gum_refcount[deformation] = 1;
    }

    /// <summary>
    /// A deformation with no count is ignored. Example: a count of 2 becomes 1 and is stored. A
    /// count of 1 drops to 0, which disposes the deformation and its mesh and removes the count.
    /// </summary>
    private void GumRelease(GingivaMeshDeformation deformation)
    {
        if (_gum_refcount.TryGetValue(deformation, out var count))
        {
            count--;
            if (count <= 0)
            {
                deformation.Dispose();
                deformation.SourceMesh?.Dispose();
                _gum_refcount.Remove(deformation);
                return;
            }
            _gum_refcount[deformation] = count;
        }
    }

    /// <summary>
    /// AddSlots, EnsureSlots, AppendSlots and CreateSlots differ only in the name format passed to
    /// AddSlotsCore.
    /// </summary>
    public void AddSlots(int count = 1)
    {
        AddSlotsCore(count, EncodedStrings.GetString96());
    }

    public void EnsureSlots(int count = 1)
    {
        AddSlotsCore(count, EncodedStrings.GetString101());
    }

    public void AppendSlots(int count = 1)
    {
        AddSlotsCore(count, EncodedStrings.GetString103());
    }

    public void CreateSlots(int count = 1)
    {
        AddSlotsCore(count, EncodedStrings.GetString104());
    }

    /// <summary>
    /// count is a target total, not an increment, because scenes are only created for indices at or
    /// beyond the current Count. Example: with 2 slots, a count of 3 creates only slot 2, and a
    /// count of 1 creates none. Indices above 5 get the default layer from _ViewportSlice, which
    /// logs an error.
    /// </summary>
    private void AddSlotsCore(int count, string nameFormat)
    {
        if (count <= 0)
            return;
        for (int i = 0; i < count; i++)
        {
            if (i >= _dental_views.Count)
            {
                var scene = new ToothScene(_screen_handler);
                // The scene name is the format filled with the slot index.
                scene.BuildScene(_ortho_data, string.Format(nameFormat, i), _ViewportSlice(i));
                _dental_views.Add(scene);
                _colorizers.AddEntryIfAbsent(scene);
            }
        }
    }

    /// <summary>
    /// GetSlot, FindSlot and GetSlotOrNull behave the same way: for an out-of-range index they log
    /// the formatted index and return null.
    /// </summary>
    public ToothScene GetSlot(int index)
    {
        return GetSlotCore(index, EncodedStrings.GetString93());
    }

    public ToothScene FindSlot(int index)
    {
        return GetSlotCore(index, EncodedStrings.GetString99());
    }

    public ToothScene GetSlotOrNull(int index)
    {
        return GetSlotCore(index, EncodedStrings.GetString92());
    }

    private ToothScene GetSlotCore(int index, string errorFormat)
    {
        if (index < 0 || index >= _dental_views.Count)
        {
            TalmeroDebug.LogError(string.Format(errorFormat, index));
            return null;
        }
        return _dental_views[index];
    }

    /// <summary>
    /// Returns AxisAlignedBox3d.Empty when the slot does not exist; isMax is passed through to the
    /// scene unchanged.
    /// </summary>
    public AxisAlignedBox3d GetSlotBounds(int viewport, bool isMax)
    {
        var viewType = GetSlotOrNull(viewport);
        if (viewType != null)
            return viewType.CalculateBounds(isMax);
        return AxisAlignedBox3d.Empty;
    }

    /// <summary>
    /// Maps viewport 0 to 5 onto Screen1 to Screen6.
    /// </summary>
    private TalmeroLayer _ViewportSlice(int viewport)
    {
        switch (viewport)
        {
            case 0:
                return TalmeroLayer.Screen1;
            case 1:
                return TalmeroLayer.Screen2;
            case 2:
                return TalmeroLayer.Screen3;
            case 3:
                return TalmeroLayer.Screen4;
            case 4:
                return TalmeroLayer.Screen5;
            case 5:
                return TalmeroLayer.Screen6;
            default:
                TalmeroDebug.LogError(string.Format(EncodedStrings.GetString92(), viewport));
                return default;
        }
    }

    /// <summary>
    /// Moves both jaw groups onto the slot's own RenderLayer. The layer is checked first to skip
    /// the recursive walk when a group is already there, but the event fires either way.
    /// </summary>
    public void SetScreenLayer(int viewport)
    {
        var viewType = GetSlotOrNull(viewport);
        if (viewType == null)
            return;
        if (viewType.UpperGroup.Layer != viewType.RenderLayer)
            viewType.UpperGroup.SetLayerRecursively(viewType.RenderLayer);
        if (viewType.LowerGroup.Layer != viewType.RenderLayer)
            viewType.LowerGroup.SetLayerRecursively(viewType.RenderLayer);
        ScreenLayerChanged?.Invoke(viewport, ScreenLayerMode.Screen);
    }

    /// <summary>
    /// ShowScreenLayer and EnableScreenLayer are aliases of SetScreenLayer.
    /// </summary>
    public void ShowScreenLayer(int viewport)
    {
        SetScreenLayer(viewport);
    }

    public void EnableScreenLayer(int viewport)
    {
        SetScreenLayer(viewport);
    }

    /// <summary>
    /// Moves the groups onto the shared Upper and Lower layers without checking their current
    /// layer, then reports Jaw.
    /// </summary>
    public void SetJawLayer(int viewport)
    {
        var viewType = GetSlotOrNull(viewport);
        if (viewType == null)
            return;
        viewType.UpperGroup.SetLayerRecursively(LayerUtility.GetLayer(TalmeroLayer.Upper));
        viewType.LowerGroup.SetLayerRecursively(LayerUtility.GetLayer(TalmeroLayer.Lower));
        ScreenLayerChanged?.Invoke(viewport, ScreenLayerMode.Jaw);
    }

    /// <summary>
    /// Applies the visibility to the scenes that exist now, then stores the value and notifies
    /// listeners.
    /// </summary>
    public void SetModelType(ModelType newType)
    {
        foreach (var item in _dental_views)
            item.ApplyModelVisibility(newType);
        _cur_model_type = newType;
        ModelTypeChanged?.Invoke(newType);
    }

    public void ApplyModelType(ModelType newType)
    {
        SetModelType(newType);
    }

    /// <summary>
    /// The five public step methods differ only in the log format passed to SetStepOnSlot.
    /// </summary>
    public void ApplyStepToSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType = ViewType.AllSimple)
    {
        SetStepOnSlot(stepInfo, viewport, viewType, EncodedStrings.GetString91());
    }

    public void ShowStepOnSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType = ViewType.AllSimple)
    {
        SetStepOnSlot(stepInfo, viewport, viewType, EncodedStrings.GetString97());
    }

    public void DisplayStepOnSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType = ViewType.AllSimple)
    {
        SetStepOnSlot(stepInfo, viewport, viewType, EncodedStrings.GetString98());
    }

    public void PresentStepOnSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType = ViewType.AllSimple)
    {
        SetStepOnSlot(stepInfo, viewport, viewType, EncodedStrings.GetString102());
    }

    public void RenderStepOnSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType = ViewType.AllSimple)
    {
        SetStepOnSlot(stepInfo, viewport, viewType, EncodedStrings.GetString105());
    }

    /// <summary>
    /// Ignored with no event before loading finishes or for a missing slot. isTargetViewportStep is
    /// true when the slot held a different step. A null step hides the root node and clears the
    /// slot, and fires StepChanged with null and None only if something else was shown before. A
    /// non-null step rebuilds everything, with the gum deformation recomputed, and always fires
    /// StepChanged, even when the step is unchanged.
    /// </summary>
    private void SetStepOnSlot(TreatmentStepInfo stepInfo, int viewport, ViewType viewType, string logFormat)
    {
        if (!_initialized)
            return;
        var viewportScreen = GetSlotOrNull(viewport);
        if (viewportScreen == null)
            return;
        bool isTargetViewportStep = viewportScreen.stepInfo != stepInfo;
        bool isStepValid = stepInfo != null;

        viewportScreen.RootNode.Visible = isStepValid;
        viewportScreen.stepInfo = stepInfo;
        viewportScreen.CurrentView = viewType;

        if (!isStepValid)
        {
            if (isTargetViewportStep)
                StepChanged?.Invoke(viewport, null, ViewType.None);
            return;
        }

        SetUpdateRenderMesh(stepInfo, ModelType.Upper, viewportScreen, viewType, true);
        SetUpdateRenderMesh(stepInfo, ModelType.Lower, viewportScreen, viewType, true);

        SetUpdateRenderTooth(stepInfo, viewportScreen, viewType);
        SetUpdateRenderAttach(stepInfo, viewportScreen, viewType);
        SetUpdateRenderPontics(stepInfo, viewportScreen, viewType);
        
        SetUpdateRenderMeshBoneJaw(viewportScreen, viewType);
        
        SetUpdateRenderUneruptedTeeth(viewportScreen, viewType);
        SetUpdateRenderCollision(viewportScreen, viewType);

        // The log receives the viewport, the plan index, the stage index and the step index, in
        // that order.
        int planIndex = stepInfo.Staging.Plan.Index;
        int stageIndex = stepInfo.Staging.Index;
        int stepNum = stepInfo.Index;
        TalmeroDebug.Log(string.Format(logFormat, viewport, planIndex, stageIndex, stepNum), Colorf.orangeRed);
        // 统一：所有实际渲染/目标步骤变更均触发
        StepChanged?.Invoke(viewport, stepInfo, viewType);
    }

    /// <summary>
    /// 设置单个视口的ViewType
    /// </summary>
    public void ApplyViewToSlot(int viewport, ViewType viewType)
    {
        if (!_initialized)
            return;
        var viewportScreen = GetSlotOrNull(viewport);
        if (viewportScreen == null || viewportScreen.stepInfo == null)
            return;
        viewportScreen.CurrentView = viewType;
        var step = viewportScreen.stepInfo;
        
        SetUpdateRenderMesh(step, ModelType.Upper, viewportScreen, viewType, false);
        SetUpdateRenderMesh(step, ModelType.Lower, viewportScreen, viewType, false);
        SetUpdateRenderTooth(step, viewportScreen, viewType);
        SetUpdateRenderAttach(step, viewportScreen, viewType);
        SetUpdateRenderPontics(step, viewportScreen, viewType);
        SetUpdateRenderMeshBoneJaw(viewportScreen, viewType);
        SetUpdateRenderUneruptedTeeth(viewportScreen, viewType);
        SetUpdateRenderCollision(viewportScreen, viewType);
        
        SlotViewChanged?.Invoke(viewport, viewType);
    }
    
    /// <summary>
    /// 设置所有视口的ViewType
    /// </summary>
    public void ApplyViewToAllSlots(ViewType viewType)
    {
        // Slots with no step are skipped silently by ApplyViewToSlot.
        if (!_initialized)
            return;
        for (int i = 0; i < _dental_views.Count; i++)
        {
            ApplyViewToSlot(i, viewType);
        }
    }

    /// <summary>
    /// UpdateAllSlotViews and RefreshAllSlotViews are aliases of ApplyViewToAllSlots.
    /// </summary>
    public void UpdateAllSlotViews(ViewType viewType)
    {
        ApplyViewToAllSlots(viewType);
    }

    public void RefreshAllSlotViews(ViewType viewType)
    {
        ApplyViewToAllSlots(viewType);
    }
    
    /// <summary>
    /// 设置带有形变效果的渲染模型
    /// </summary>
    private void SetUpdateRenderMesh(TreatmentStepInfo stepInfo, ModelType modelType, ToothScene viewport, ViewType viewType, bool updateDeformation = true)
    {
        // Indexes the dictionaries directly, so the step must have an entry for this jaw from
        // loading.
        GingivaMeshDeformation deformation = modelType == ModelType.Upper ? 
            _gum_up_deformation[stepInfo] : 
            _gum_low_deformation[stepInfo];
        
        var mesh = viewport.SelectJawMesh(modelType);
        // The gum shows when either gingiva flag is set, and its material is rebuilt on every
        // call.
        mesh.Visible = viewType.HasFlag(ViewType.Gingiva) ||  viewType.HasFlag(ViewType.TrsGingiva);
        MaterialType mt = modelType == ModelType.Upper ? MaterialType.GingivaUpper : MaterialType.GingivaLower;
        mesh.SetMaterial(MaterialFactory.CreateMaterialForView(mt, viewType, 0));

        if (!updateDeformation)
            return;
        
        // 根据当前Step配置设置形变状态（不管有没有牙齿变换）
        deformation.ClearToothTransform();  // 清空之前的状态
        foreach (var toothInfoPair in stepInfo.infoContainers)
        {
            var toothId = toothInfoPair.Key;
            if (toothId.Jaw != modelType) continue;
            
            var trs = TreatmentTransformUtils.GenerateTransform(toothInfoPair.Value);
            deformation.SetToothTransform(toothId, trs);
        }
        
        // 执行形变
        deformation.UpdateMesh();
        
        // 应用到Mesh
        mesh.SetMesh(deformation.SourceMesh, true);
        
        mesh.MeshUpdate(true);
    }

    private void SetUpdateRenderPontics(TreatmentStepInfo stepInfo, ToothScene viewportScreen, ViewType viewType)
    {
        // Resetting comes first so that pontics from the previously shown step vanish even when
        // this method returns early.
        viewportScreen.ResetPonticNodes();
        if (stepInfo.ponticData == null || stepInfo.ponticData.ponticList.Count == 0)
            return;
        
        if (!viewType.HasFlag(ViewType.Pontic))
            return;
        
        int index = 0;
        foreach (var ponticInfo in stepInfo.ponticData.ponticList)
        {
            string pontic_name = ponticInfo.ponticName;
            // A pontic deleted in this step is skipped without advancing index, so the pooled
            // nodes used stay contiguous from 0.
            if (ponticInfo.deletedInThisStep)
                continue;
            RenderObject pontic_parent = viewportScreen.ResolveContainer(ponticInfo.modelLocation);
            var pontic = viewportScreen.ResolvePontic(index);
            pontic.PonticRecord = ponticInfo;
            viewportScreen.UpdatePonticMaterial(pontic);
            
            var ponticObject = pontic.Mesh;
            ponticObject.SetParent(pontic_parent, true, true);
            ponticObject.Visible = true;
            IMesh mesh = SingletonBase<PonticManager>.Instance.GetMesh(pontic_name, false);
            ponticObject.SetMesh(mesh, true);
            ponticObject.MeshUpdate(true);
            // The final position is the tooth centre plus the relative move; rotation and scale
            // are applied as stored.
            var new_position = ponticInfo.ponticToothCenter + ponticInfo.ponticRelativeMove;
            ponticObject.SetLocalPositionAndRotation(new_position, ponticInfo.ponticLocalRotation);
            ponticObject.LocalScale = ponticInfo.ponticLocalScale;
            index++;
        }
    }

    /// <summary>
    /// 设置组织/牙槽骨
    /// </summary>
    private void SetUpdateRenderMeshBoneJaw(ToothScene viewport, ViewType viewType)
    {
        // Bone shows for either Bone or TrsBone, and a jaw with no CBCT mesh is skipped.
        bool isShow = viewType.HasFlag(ViewType.Bone) || viewType.HasFlag(ViewType.TrsBone);

        var boundMax = viewport.SelectCbctMesh(ModelType.Upper);
        if (boundMax != null)
        {
            boundMax.Visible = isShow;
            boundMax.SetMaterial(MaterialFactory.CreateMaterialForView(MaterialType.BoneUpper, viewType, 0));
        }
        
        var boundMand = viewport.SelectCbctMesh(ModelType.Lower);
        if (boundMand != null)
        {
            boundMand.Visible = isShow;
            boundMand.SetMaterial(MaterialFactory.CreateMaterialForView(MaterialType.BoneLower, viewType, 0));
        }
    }
    
    /// <summary>
    /// Hides every tooth first, then shows and poses only the teeth listed in the step, using the
    /// transform built from each tooth's info.
    /// </summary>
    private void SetUpdateRenderTooth(TreatmentStepInfo stepInfo, ToothScene viewportScreen, ViewType viewType)
    {
        var stagingMeshInfo = stepInfo.MeshInfo;

        // 当前索引的渲染模型都隐藏
        viewportScreen.ToggleToothVisibility(false);
        if (!viewType.HasFlag(ViewType.Tooth) && !viewType.HasFlag(ViewType.ToothMerged))
        {
            return;
        }

        foreach (var toothInfoPair in stepInfo.infoContainers)
        {
            var toothId = toothInfoPair.Key;
            var trs = TreatmentTransformUtils.GenerateTransform(toothInfoPair.Value);
            
            var screenObj = viewportScreen.CreateTooth(toothId);
            screenObj.Visible = true;
            screenObj.SetLocalPositionAndRotation(trs.ExtractPosition(), trs.ExtractRotation());
            
            var mergedData = _ortho_data.cbctData;
            bool isSetMergedMesh = false;
            IMesh ppMesh;
            // The merged mesh is used only when the ToothMerged flag is set, CBCT data exists and
            // it holds a merged mesh for this tooth.
            if (viewType.HasFlag(ViewType.ToothMerged) && mergedData != null && mergedData.mergedToothMeshes.TryGetValue(toothId, out ppMesh))
            {
                var mergedRenderMesh = viewportScreen.GetOrCreateChildMesh(toothId);
                mergedRenderMesh.Visible = true;
                mergedRenderMesh.SetMesh(ppMesh, true);
                mergedRenderMesh.MeshUpdate(true);
                isSetMergedMesh = true;
            }
            
            // When a merged child mesh is shown, the tooth's own render is switched off. Otherwise
            // the step's teethData must contain this tooth.
            screenObj.SetUseRender(!isSetMergedMesh, true);
            if (!isSetMergedMesh)
            {
                // 直接使用原始mesh
                var mesh = stagingMeshInfo.teethData[toothId];
                screenObj.SetMesh(mesh, true);
                screenObj.MeshUpdate(true);
            }
            
            viewportScreen.ApplyToothMaterial(toothId, viewType);
        }
    }

    /// <summary>
    /// Unerupted teeth show only with the UneruptedTeeth flag; both jaws use the ToothNormal
    /// material.
    /// </summary>
    private void SetUpdateRenderUneruptedTeeth(ToothScene viewportScreen, ViewType viewType)
    {
        var maxUneruptedTeethObj = viewportScreen.GetUneruptedMesh(ModelType.Upper);
        if (maxUneruptedTeethObj != null)
        {
            maxUneruptedTeethObj.Visible = viewType.HasFlag(ViewType.UneruptedTeeth);
            maxUneruptedTeethObj.SetMaterial(MaterialFactory.CreateMaterialForView(MaterialType.ToothNormal, viewType, 0));
        }
        
        var mandUneruptedTeethObj = viewportScreen.GetUneruptedMesh(ModelType.Lower);
        if (mandUneruptedTeethObj != null)
        {
            mandUneruptedTeethObj.Visible = viewType.HasFlag(ViewType.UneruptedTeeth);
            mandUneruptedTeethObj.SetMaterial(MaterialFactory.CreateMaterialForView(MaterialType.ToothNormal, viewType, 0));
        }
    }

    /// <summary>
    /// Scans the stage up to and including the current step, keeping the last Attachment step seen.
    /// Example: with statuses [other, Attachment, other, other] and the current step at index 3,
    /// previousStep is index 1. With the current step at index 0, no Attachment step has been seen
    /// and nothing is drawn.
    /// </summary>
    private void SetUpdateRenderAttach(TreatmentStepInfo stepInfo, ToothScene viewport, ViewType viewType)
    {
        viewport.ResetAttachments();
        if (!viewType.HasFlag(ViewType.Attach))
        {
            return;
        }
        int idx = 0;
        
        var staging = stepInfo.Staging;
        bool isAttachStep = true;
        TreatmentStepInfo previousStep = null;
        
        for (int i = 0; i < staging.stepList.Count; i++)
        {
            var step = staging.stepList[i];
            if (step.stepStatus == TreatmentStepType.Attachment)
            {
                previousStep = step;
                isAttachStep = false;
            }
            
            if (step == stepInfo) // 当前步骤
            {
                break;
            }
        }

        if (isAttachStep)
        {
            return;
        }
        
        foreach (var toothInfoPair in previousStep.infoContainers)
        {
            var toothId = toothInfoPair.Key;
            var toothAttachs = toothInfoPair.Value;
            if (toothAttachs.attachInfos == null || toothAttachs.attachInfos.Count == 0)
                continue;
            // Each attachment's local TRS, built with unit scale, is multiplied by the tooth axis;
            // the attachment's own scale is set separately afterwards.
            var trs = toothAttachs.toothAxis;
            var screenObj = viewport.CreateTooth(toothId);
            foreach (var attachInfo in toothAttachs.attachInfos)
            {
                // idx runs across all teeth, so every attachment gets its own pooled node.
                var attachObj = viewport.ResolveAttachment(idx);
                
                attachObj.SelectedTooth = toothId;      // 牙的id
                attachObj.AttachmentRecord = attachInfo;
                attachObj.ToothRecord = toothAttachs;
                viewport.UpdateAttachmentMaterial(attachObj);
                
                attachObj.Mesh.SetParent(screenObj, true, true);
                attachObj.Mesh.Visible = true;
                IMesh mesh = SingletonBase<AttachManager>.Instance.GetMesh(attachInfo, false);
                attachObj.Mesh.SetMesh(mesh, true);
                attachObj.Mesh.MeshUpdate(true);
                ref var pos = ref attachInfo.attachLocalPosition;
                ref var rot = ref attachInfo.attachLocalRotation;
                Matrix4x4d mat2, mat3;
                Vector3d s = Vector3d.One;
                mat2 = Matrix4x4d.TRS(ref pos, ref rot, ref s);
                mat3 = trs * mat2;
                attachObj.Mesh.SetLocalPositionAndRotation(mat3.ExtractPosition(), mat3.ExtractRotation());
                attachObj.Mesh.LocalScale = attachInfo.attachLocalScale;
                idx++;
            }
        }
    }

    /// <summary>
    /// 根据碰撞检测规则，更新碰撞显示
    /// </summary>
    private void SetUpdateRenderCollision(ToothScene viewportScreen, ViewType viewType)
    {
        // Does nothing for a null scene or for one with no colorizer. The Collision flag shows the
        // occlusion gradient, and any other view resets the tooth colours.
        if (viewportScreen == null)
            return; 

        bool isShowCollision = viewType.HasFlag(ViewType.Collision); 
        var colorizer = _colorizers.FindEntry(viewportScreen);
        if (colorizer == null)
            return;

        if (isShowCollision)
        {
            colorizer.ShowOcclusionGradient(viewType);
            return;
        }
        colorizer.ResetToothColors(viewType);
    }
}
