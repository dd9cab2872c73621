/*
 * Declares the IPR overlay view model: an observable list of ToothMeasureViewModel items, the
 * selected arches, and the first display set's populate method. It also holds the geometry helper
 * that turns two teeth of a step into label anchor points and a label direction. It has the lookup
 * that maps a step to its index in the plan list view model as well. The populate methods all feed
 * IprItems, and they read both the geometry helper and the index lookup.
 */
using System;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;

/// <summary>
/// 提供治疗步骤 IPR（牙间邻面去釉）的数据处理逻辑。
/// 包括步骤 IPR 分组、累计统计以及 ViewModel 生成等功能。
/// </summary>
public partial class IprOverlayViewModel : TalmeroViewModel
{
    /// <summary>
    /// IPR 列表及模型标签数据。
    /// </summary>
    public readonly TalmeroObservableList<ToothMeasureViewModel> IprItems = new TalmeroObservableList<ToothMeasureViewModel>();

    /// <summary>
    /// 当前编辑器关联的模型类型。
    /// </summary>
    public ModelType ActiveModelType
    {
        // The setter is internal, so only code in this assembly changes the arch selection;
        // changes go through SetProperty with a name from the string table.
        get => _modelType;
        internal set
        {
            SetProperty(ref _modelType, value, StringTable.GetString364(), true);
        }
    }
    /// <summary>
    /// Both arches are selected by default.
    /// </summary>
    private ModelType _modelType = ModelType.Upper | ModelType.Lower;

    /// <summary>
    /// 按牙对填充 IPR 列表及模型标签数据（第一套显示参数）。
    /// </summary>
    internal void PopulateIprItemsSetOne(int setPlanCount, TreatmentStepInfo currentStep, ModelType modelType)
    {
        // Each populate method clears IprItems first, so the last set called decides the contents.
        this.IprItems.Clear();
 
        var currentStepIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, false);//当前步骤及之前的步骤
        var futureAllIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, true);//全部步骤
        var currentStepIPRSumData = GetCurrentStepAndPreviousIPRTotalData(currentStep);//仅当前步骤
        var stepCounts = GetCurrentStepFatherNumber(currentStep);

        foreach (var (toothPair, currentIPRList) in currentStepIprGroupData)
        {
            var (tNum1, tNum2) = toothPair;

            ModelType targetModelType = ModelType.Unknown;
            if (tNum1.IsUpper && tNum2.IsUpper)
            {
                targetModelType = ModelType.Upper;
            }
            else if (tNum1.IsLower && tNum2.IsLower)
            {
                targetModelType = ModelType.Lower;
            }
            else
            {
                continue; //  跳过 Space 类型
            }

            if (!modelType.HasFlag(targetModelType))
            {
                continue; //  跳过未选中的颌型
            }

            //构建列表数据
            _ = futureAllIprGroupData.TryGetValue(toothPair, out var futureIprList);
            ToothMeasureViewModel iprVM = new ToothMeasureViewModel(targetModelType);
            iprVM.FirstTooth = tNum1;
            iprVM.SecondTooth = tNum2;
            iprVM.Step = setPlanCount;

            int futureIPRCount = GetIPRCount(futureIprList);

            int currentIPRCount = GetIPRCount(currentIPRList);
            // List texts: the whole-plan total first, then the amount accumulated up to and
            // including the current step.
            iprVM.ToothNumberText.Text = (TreatmentIPRInfo.IPR_UNIT * futureIPRCount).ToString(StringTable.GetString367());
            iprVM.NoteText.Text = (TreatmentIPRInfo.IPR_UNIT*currentIPRCount).ToString(StringTable.GetString368());
   

            //构建模型上的标签
            #region 构建模型标签数据
            var(iprBoxLeft, iprBoxRight) = CaculateBoxCenters(currentStep, tNum1, tNum2, 3721, 6810, out Vector3d iprDirection);
            // The offsets 3721 and 6810 only affect the direction output; the points are the two
            // teeth's centers.
            iprVM.Point1 = iprBoxLeft;
            iprVM.Point2 = iprBoxRight;
            iprVM.Direction = iprDirection;
            iprVM.Size = 6356;
             string strText = StringTable.GetString369();
            // currentStepIPRSumData holds only the current step's records, so pairs with IPR only
            // in earlier steps fall to the fallback string and start hidden.
            if (currentStepIPRSumData.TryGetValue(toothPair,out var ipr))
            {
                int iprCount = GetIPRCount(ipr);
                strText = (TreatmentIPRInfo.IPR_UNIT*iprCount).ToString(StringTable.GetString370());
                iprVM.VisibilityToggle.IsOn = true;
            }
            else
            {
                strText = StringTable.GetString371();
                iprVM.VisibilityToggle.IsOn = false;
            }

            iprVM.ValueText.SmartStrings = new string[] { strText, stepCounts.ToString() };
            //点击某个矩形框时的tips提示信息
            iprVM.DistanceText.Text = strText;
            #endregion
            this.IprItems.Add(iprVM);
        }
    }

    /// <summary>
    /// 计算两颗牙齿在当前步骤下的中心位置，并输出标签方向
    /// </summary>
    private (Vector3d LeftBoxCenter, Vector3d RightBoxCenter) CaculateBoxCenters( TreatmentStepInfo currentStep, 
                                                                    ToothId toothId1, 
                                                                    ToothId toothId2, 
                                                                    double offsetDistanceLeft, double offsetDistanceRight, out Vector3d toothDirection)
    {
        // Set before the validity check, so an invalid pair still returns AxisZm as direction
        // together with two zero points.
        toothDirection = Vector3d.AxisZm;
        //牙齿编号无效时直接返回
        if (toothId1.Invalid || toothId2.Invalid)
        {
            return (Vector3d.Zero, Vector3d.Zero);
        }
        // Both teeth must have entries in infoContainers and in MeshInfo.teethData for this step.
        var toothInfo1 = currentStep.infoContainers[toothId1];
        var toothInfo2 = currentStep.infoContainers[toothId2];
        IMesh toothMesh1 = currentStep.MeshInfo.teethData[toothId1];
        IMesh toothMesh2 = currentStep.MeshInfo.teethData[toothId2];
        Matrix4x4d tooth1Transform = TreatmentTransformUtils.GenerateTransform(toothInfo1);
        Matrix4x4d tooth2Transform = TreatmentTransformUtils.GenerateTransform(toothInfo2);

        // Each center is the mesh bounding-box center moved by that tooth's step transform, giving
        // the tooth's position in that step.
        Vector3d leftRealCenter = tooth1Transform.Multiply3x4(toothMesh1.GetBoundingBox().Center);
        Vector3d rightRealCenter = tooth2Transform.Multiply3x4(toothMesh2.GetBoundingBox().Center);
        // Each tooth's Z axis is mapped through its own tooth axis and then its step transform;
        // the normalized sum is their average direction.
        Vector3d leftToothBaseZDir = toothInfo1.toothAxis.MultiplyVector(Vector3d.AxisZm).Normalized;
        Vector3d rightToothBaseZDir = toothInfo2.toothAxis.MultiplyVector(Vector3d.AxisZm).Normalized;
        leftToothBaseZDir = tooth1Transform.MultiplyVector(leftToothBaseZDir).Normalized;
        rightToothBaseZDir = tooth2Transform.MultiplyVector(rightToothBaseZDir).Normalized;
        toothDirection = (leftToothBaseZDir + rightToothBaseZDir).Normalized;
 
        // The Y axes are handled the same way to give the side component of the direction.
        Vector3d leftToothBaseYDir = toothInfo1.toothAxis.MultiplyVector(Vector3d.AxisYm).Normalized;
        Vector3d rightToothBaseYDir = toothInfo2.toothAxis.MultiplyVector(Vector3d.AxisYm).Normalized;

        leftToothBaseYDir = tooth1Transform.MultiplyVector(leftToothBaseYDir).Normalized;
        rightToothBaseYDir = tooth2Transform.MultiplyVector(rightToothBaseYDir).Normalized;
        Vector3d offsetYVec = (leftToothBaseYDir + rightToothBaseYDir).Normalized;
    
        // Example: with weights 16 and 6 and perpendicular unit averages Z and Y, the sum 16Z + 6Y
        // has length √292 ≈ 17.09, so the normalized direction is ≈ 0.936Z + 0.351Y.
        toothDirection = offsetDistanceLeft*toothDirection+ offsetDistanceRight* offsetYVec;
        toothDirection.Normalize();
        return (leftRealCenter, rightRealCenter);
    }
    /// <summary>
    /// 在方案列表中查找当前步骤对应的步骤序号，未找到时返回 -1。
    /// </summary>
    private int GetCurrentStepFatherNumber(TreatmentStepInfo currentStep)
    {
        // Searches the plan headers of the shared TreatmentPlanListViewModel from
        // ViewModelManager's singleton.
        var steps = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>().planHeaders;
        foreach (SimulationViewModel eachGroup in steps)
        {
            foreach (TreatmentStepViewModel eachStep in eachGroup.Steps)
            {
                // Matches by reference, so an equal but separate step object is not found.
                if (Object.ReferenceEquals(eachStep.StepInfo, currentStep))
                {
                    return eachStep.Index;
                }
            }
        }
        // -1 is placed in each item's ValueText as the step number when no match exists.
        return -1;
    }
}
