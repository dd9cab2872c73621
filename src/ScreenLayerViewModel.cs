/*
 * Keeps IPR overlay view models in step with TreatmentViewManager events, either one per screen
 * slot or, in jaw mode, five layers filled from a single step. BindController must run first,
 * because every handler returns early while no controller is set, and most handlers also return
 * when the event's slot is missing. _multiLayerSource chooses the mode: it is -1 for per-screen
 * mode, and otherwise it holds the slot that switched to jaw mode. A layer's visibility follows
 * the IPR flag of its view type, while the model type is pushed to every layer.
 * ToothMeasureViewModel is a separate holder whose points, direction, size, tooth pair and step
 * all go through SetProperty.
 */
using System.Collections.Generic;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class ScreenLayerViewModel : TalmeroViewModel
{
    /// <summary>
    /// In jaw mode, layers 0 to 4 are filled; LayerModelType maps index 3 to Upper, index 4 to
    /// Lower and the rest to Both.
    /// </summary>
    const int LayerCount = 5;

    /// <summary>
    /// In per-screen mode the key is a slot index, and in jaw mode it is a layer index.
    /// </summary>
    public readonly TalmeroObservableDictionary<int, IprOverlayViewModel> layers = new TalmeroObservableDictionary<int, IprOverlayViewModel>();

    public ScreenLayerViewModel()
    {
    }

    public void BindController(TreatmentViewManager target)
    {
        _target = target;
        _modelType = _target.CurrentModelType;
        // Each handler is removed before it is added, so binding the same controller again does
        // not attach it twice.
        _target.StepChanged -= OnStepChanged;
        _target.StepChanged += OnStepChanged;
        _target.SlotViewChanged -= OnViewTypeChanged;
        _target.SlotViewChanged += OnViewTypeChanged;
        _target.ModelTypeChanged -= OnModelTypeChanged;
        _target.ModelTypeChanged += OnModelTypeChanged;
        _target.ScreenLayerChanged -= OnScreenLayerModeChanged;
        _target.ScreenLayerChanged += OnScreenLayerModeChanged;
    }

    public void SetLayersVisible(bool visible)
    {
        // This sets only this container's Visible; each layer keeps its own Visible flag.
        Visible = visible;
    }

    static ModelType LayerModelType(int layerIndex)
    {
        if (layerIndex == 3)
            return ModelType.Upper;
        if (layerIndex == 4)
            return ModelType.Lower;
        return ModelType.Both;
    }

    /// <summary>
    /// A new layer takes the current _modelType, so it matches the last ModelTypeChanged event
    /// without waiting for the next one.
    /// </summary>
    IprOverlayViewModel GetOrCreateLayer(int layerIndex)
    {
        IprOverlayViewModel layer;
        if (!layers.TryGetValue(layerIndex, out layer))
        {
            layer = new IprOverlayViewModel();
            layer.ActiveModelType = _modelType;
            layers[layerIndex] = layer;
        }
        return layer;
    }

    void RemoveLayer(int layerIndex)
    {
        layers.Remove(layerIndex);
    }

    void UpdateLayer(int layerIndex, TreatmentStepInfo stepInfo, ModelType modelType)
    {
        GetOrCreateLayer(layerIndex).PopulateIprItemsSetThree(layerIndex, stepInfo, modelType);
    }

    void OnStepChanged(int screenIndex, TreatmentStepInfo stepInfo, ViewType viewType)
    {
        if (_target == null)
            return;
        if (_target.GetSlot(screenIndex) == null)
            return;

        // In per-screen mode, only the layer for this slot is rebuilt with Both, or it is removed
        // when no step info is given.
        if (_multiLayerSource == -1)
        {
            if (stepInfo != null)
                UpdateLayer(screenIndex, stepInfo, ModelType.Both);
            else
                RemoveLayer(screenIndex);

            IprOverlayViewModel layer;
            // A removed layer is absent, so TryGetValue skips setting its visibility.
            if (layers.TryGetValue(screenIndex, out layer))
                layer.Visible = viewType.HasFlag(ViewType.IPR);
        }
        else
        {
            // In jaw mode, a step change from any existing slot rebuilds all five layers from that
            // step, or removes all of them when stepInfo is null.
            for (int i = 0; i < LayerCount; i++)
            {
                if (stepInfo != null)
                    UpdateLayer(i, stepInfo, LayerModelType(i));
                else
                    RemoveLayer(i);

                IprOverlayViewModel layer;
                if (layers.TryGetValue(i, out layer))
                    layer.Visible = viewType.HasFlag(ViewType.IPR);
            }
        }
    }

    void OnViewTypeChanged(int screenIndex, ViewType viewType)
    {
        if (_target == null)
            return;
        if (_target.GetSlot(screenIndex) == null)
            return;

        IprOverlayViewModel layer;
        // Only the layer keyed by this index changes; in jaw mode, that is the layer with the same
        // number.
        if (layers.TryGetValue(screenIndex, out layer))
            layer.Visible = viewType.HasFlag(ViewType.IPR);
    }

    void OnModelTypeChanged(ModelType modelType)
    {
        if (_target == null)
            return;

        // Stored so that layers created later start with this type as well.
        _modelType = modelType;
        foreach (IprOverlayViewModel layer in layers.Values)
            layer.ActiveModelType = _modelType;
    }

    void OnScreenLayerModeChanged(int screenIndex, TreatmentViewManager.ScreenLayerMode mode)
    {
        if (_target == null)
            return;
        if (_target.GetSlot(screenIndex) == null)
            return;

        if (mode == TreatmentViewManager.ScreenLayerMode.Jaw)
        {
            TreatmentStepInfo stepInfo = _target.GetSlot(screenIndex)?.stepInfo;
            for (int i = 0; i < LayerCount; i++)
                UpdateLayer(i, stepInfo, LayerModelType(i));
            // Set after filling the layers, so later step events take the jaw branch.
            _multiLayerSource = screenIndex;
            return;
        }

        // Any other mode keeps only the entry keyed by this slot; for example, leaving jaw mode
        // from slot 1 keeps layer 1 and drops layers 0, 2, 3 and 4.
        layers.RemoveAll(pair => pair.Key != screenIndex);
        _multiLayerSource = -1;
    }

    TreatmentViewManager _target;
    ModelType _modelType = ModelType.Both;
    int _multiLayerSource = -1;
}

public class ToothMeasureViewModel : TalmeroViewModel
{
    public readonly TalmeroTextVM DistanceText = new TalmeroTextVM();
    public readonly TalmeroTextVM ToothNumberText = new TalmeroTextVM();
    public readonly TalmeroTextVM NoteText = new TalmeroTextVM();
    /// <summary>
    /// Unlike the other text view models here, ValueText is created with PlainTextMode off.
    /// </summary>
    public readonly TalmeroTextVM ValueText = new TalmeroTextVM(){PlainTextMode = false};
    public readonly TalmeroToggleVM VisibilityToggle = new TalmeroToggleVM();

    public Vector3d Point1
    {
        get => _point1;
        set => SetProperty(ref _point1, value);
    }
    public Vector3d Point2
    {
        get => _point2;
        set => SetProperty(ref _point2, value);
    }
    public Vector3d Direction
    {
        get => _direction;
        set => SetProperty(ref _direction, value);
    }
    public float Size
    {
        get => _size;
        set => SetProperty(ref _size, value);
    }
    public ToothId FirstTooth
    {
        get => _firstTooth;
        set => SetProperty(ref _firstTooth, value);
    }
    public ToothId SecondTooth
    {
        get => _secondTooth;
        set => SetProperty(ref _secondTooth, value);
    }
    public int Step
    {
        get => _step;
        set => SetProperty(ref _step, value);
    }
    /// <summary>
    /// Fixed at construction and has no setter.
    /// </summary>
    public ModelType ModelKind => _modelKind;

    public ToothMeasureViewModel(ModelType modelType)
    {
        _modelKind = modelType;
    }

    Vector3d _point1;
    Vector3d _point2;
    Vector3d _direction;
    float _size;
    ToothId _firstTooth;
    ToothId _secondTooth;
    int _step;
    readonly ModelType _modelKind;
}
