/*
 * Builds label view models for measured gaps between neighbouring teeth in the same arch, so a
 * view can draw a value between two tooth centres. BuildGapLabels rebuilds the whole label list on
 * each call, and ComputeAnchorPoints places each label from the two teeth's posed centres and
 * axes. BindController records the controller's model type and follows its changes in
 * ActiveModelKind. The label list and the active model type are kept apart, and nothing here
 * filters labels by model type.
 */
using System;
using System.Collections.Generic;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;

/// <summary>
/// interproximalGap 측정용 vm
/// </summary>
public class GapLabelViewModel : TalmeroViewModel
{
    /// <summary>
    /// Holds the distance text that BuildGapLabels formats.
    /// </summary>
    public readonly TalmeroTextVM LabelText = new TalmeroTextVM();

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
    public bool IsFlagged
    {
        get => _isFlagged;
        set => SetProperty(ref _isFlagged, value);
    }
    public int Step
    {
        get => _step;
        set => SetProperty(ref _step, value);
    }
    /// <summary>
    /// Fixed at construction; BuildGapLabels passes Upper or Lower depending on which arch both
    /// teeth are in.
    /// </summary>
    public ModelType ModelKind => _modelKind;

    public GapLabelViewModel(ModelType modelType)
    {
        _modelKind = modelType;
    }

    Vector3d _point1;
    Vector3d _point2;
    Vector3d _direction;
    float _size;
    bool _isFlagged;
    int _step;
    readonly ModelType _modelKind;
}

public class InterproximalGapViewModel : TalmeroViewModel
{
    /// <summary>
    /// These weights blend the averaged occlusal and lingual axes into the label direction, so the
    /// occlusal axis counts 16 to 6 before normalizing.
    /// </summary>
    const double OcclusalWeight = 16d;
    const double LingualWeight = 6d;
    const float LabelSize = 15f;

    public readonly TalmeroObservableList<GapLabelViewModel> GapLabels = new TalmeroObservableList<GapLabelViewModel>();

    public ModelType ActiveModelKind
    {
        get => _activeModelKind;
        internal set => SetProperty(ref _activeModelKind, value);
    }

    public InterproximalGapViewModel()
    {
        // Starts hidden.
        Visible = false;
    }

    public void BindController(TreatmentViewManager target)
    {
        _target = target;
        ActiveModelKind = _target.CurrentModelType;
        // Removing the handler before adding it means that calling this again with the same
        // controller leaves one handler instead of two.
        _target.ModelTypeChanged -= OnModelTypeChanged;
        _target.ModelTypeChanged += OnModelTypeChanged;
    }

    internal void BuildGapLabels(int step, TreatmentStepInfo stepInfo, List<InterproximalGapInfo> gaps)
    {
        // Clearing first makes each call a full replacement, so an empty gap list leaves no
        // labels.
        GapLabels.Clear();
        foreach (InterproximalGapInfo gap in gaps)
        {
            ModelType modelType;
            if (gap.TNum1.IsUpper && gap.TNum2.IsUpper)
                modelType = ModelType.Upper;
            else if (gap.TNum1.IsLower && gap.TNum2.IsLower)
                modelType = ModelType.Lower;
            else
                continue;

            GapLabelViewModel label = new GapLabelViewModel(modelType);
            label.Step = step;
            label.IsFlagged = gap.IsOverlapping;
            // The sign is dropped here and overlap is shown through IsFlagged instead; for
            // example, -0.25 becomes 0.25 and then 0.3 with AwayFromZero.
            double distance = Math.Round(Math.Abs(gap.SignedDistance), 1, MidpointRounding.AwayFromZero);
            label.LabelText.Text = distance.ToString(StringTable.GetString363());

            Vector3d direction;
            (label.Point1, label.Point2) = ComputeAnchorPoints(stepInfo, gap.TNum1, gap.TNum2, OcclusalWeight, LingualWeight, out direction);
            label.Direction = direction;
            label.Size = LabelSize;
            GapLabels.Add(label);
        }
    }

    internal void ClearLabels()
    {
        GapLabels.Clear();
    }

    void OnModelTypeChanged(ModelType modelType)
    {
        ActiveModelKind = modelType;
    }

    static (Vector3d, Vector3d) ComputeAnchorPoints(TreatmentStepInfo stepInfo, ToothId tooth1, ToothId tooth2, double occlusalWeight, double lingualWeight, out Vector3d direction)
    {
        // With an invalid tooth, both points come back as zero and the direction stays -Z.
        direction = Vector3d.AxisZm;
        if (tooth1.Invalid || tooth2.Invalid)
            return (Vector3d.Zero, Vector3d.Zero);

        TreatmentToothInfo info1 = stepInfo.infoContainers[tooth1];
        TreatmentToothInfo info2 = stepInfo.infoContainers[tooth2];
        IMesh mesh1 = stepInfo.MeshInfo.teethData[tooth1];
        IMesh mesh2 = stepInfo.MeshInfo.teethData[tooth2];
        Matrix4x4d transform1 = TreatmentTransformUtils.GenerateTransform(info1);
        Matrix4x4d transform2 = TreatmentTransformUtils.GenerateTransform(info2);

        // The local bounding-box centre is moved by the step transform into the tooth's current
        // pose.
        Vector3d center1 = mesh1.GetBoundingBox().Center;
        Vector3d point1 = transform1.Multiply3x4(ref center1);
        Vector3d center2 = mesh2.GetBoundingBox().Center;
        Vector3d point2 = transform2.Multiply3x4(ref center2);

        Vector3d down1 = Vector3d.AxisZm;
        Vector3d down2 = Vector3d.AxisZm;
        // Local -Z is turned through the tooth axis and then the step transform to give each
        // tooth's occlusal direction; the two are averaged by adding them and normalizing.
        Vector3d occlusal1 = info1.toothAxis.MultiplyVector(ref down1);
        Vector3d occlusal2 = info2.toothAxis.MultiplyVector(ref down2);
        occlusal1 = transform1.MultiplyVector(ref occlusal1).Normalized;
        occlusal2 = transform2.MultiplyVector(ref occlusal2).Normalized;
        direction = (occlusal1 + occlusal2).Normalized;

        Vector3d back1 = Vector3d.AxisYm;
        Vector3d back2 = Vector3d.AxisYm;
        // The lingual direction is averaged the same way, starting from local -Y.
        Vector3d lingual1 = info1.toothAxis.MultiplyVector(ref back1);
        Vector3d lingual2 = info2.toothAxis.MultiplyVector(ref back2);
        lingual1 = transform1.MultiplyVector(ref lingual1).Normalized;
        lingual2 = transform2.MultiplyVector(ref lingual2).Normalized;
        Vector3d lingual = (lingual1 + lingual2).Normalized;

        // Example: occlusal (0,0,-1) and lingual (0,-1,0) give (0,-6,-16), which normalizes to
        // about (0,-0.351,-0.936).
        direction = occlusalWeight * direction + lingualWeight * lingual;
        direction.Normalize();
        return (point1, point2);
    }

    TreatmentViewManager _target;
    /// <summary>
    /// Stays Both until BindController copies the controller's value.
    /// </summary>
    ModelType _activeModelKind = ModelType.Both;
}
