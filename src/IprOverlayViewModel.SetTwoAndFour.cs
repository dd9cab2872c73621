/*
 * Builds the IPR overlay items for the second and fourth display sets, using the same flow as the
 * other populate methods. Each method groups records by ordered tooth pair with the shared
 * helpers: cumulative to the current step, all steps, and the current step only. It then walks the
 * cumulative groups, skipping cross-arch pairs and unselected arches, and adds one
 * ToothMeasureViewModel per pair to IprItems. The two methods differ only in their format and
 * fallback strings, the offset weights passed to CaculateBoxCenters, and the label Size.
 */
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;

public partial class IprOverlayViewModel : TalmeroViewModel
{
    /// <summary>
    /// 按牙对填充 IPR 列表及模型标签数据（第二套显示参数）。
    /// </summary>
    /// <param name="setPlanCount"></param>
    /// <param name="currentStep"></param>
    /// <param name="modelType"></param>
    internal void PopulateIprItemsSetTwo(int setPlanCount, TreatmentStepInfo currentStep, ModelType modelType)
    {
        // Replaces any items left by an earlier call, including calls from another display set.
        this.IprItems.Clear();

        var currentStepIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, false);
        var futureAllIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, true);
        var currentStepIPRSumData = GetCurrentStepAndPreviousIPRTotalData(currentStep);
        var stepCounts = GetCurrentStepFatherNumber(currentStep);

        // Items are added in the order the cumulative dictionary enumerates its pairs.
        foreach (var (toothPair, currentIPRList) in currentStepIprGroupData)
        {
            var (tNum1, tNum2) = toothPair;

            ModelType targetModelType = ModelType.Unknown;
            // Both teeth must be on the same arch; a mixed pair is skipped, not assigned an arch.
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

            // The all-steps group is a superset of the cumulative one, so this total is at least
            // currentIPRCount when the lookup succeeds.
            int futureIPRCount = GetIPRCount(futureIprList);

            int currentIPRCount = GetIPRCount(currentIPRList);
            // The whole-plan total and the cumulative amount use separate format strings in this
            // set, unlike the third set, which uses one for both.
            iprVM.ToothNumberText.Text = (TreatmentIPRInfo.IPR_UNIT * futureIPRCount).ToString(StringTable.GetString372());

            iprVM.NoteText.Text = (TreatmentIPRInfo.IPR_UNIT * currentIPRCount).ToString(StringTable.GetString373());
            //构建模型上的标签
            #region 构建模型标签数据
            var (iprBoxLeft, iprBoxRight) = CaculateBoxCenters(currentStep, tNum1, tNum2, 6065, 5046, out Vector3d iprDirection);
            // The offsets 6065 and 5046 only weight the direction sum inside CaculateBoxCenters;
            // these two points are the teeth's transformed bounding-box centers whatever the
            // offsets.
            iprVM.Point1 = iprBoxLeft;
            iprVM.Point2 = iprBoxRight;
            iprVM.Direction = iprDirection;
            iprVM.Size = 6875;
            string strText = StringTable.GetString374();
            // When the current step has records for the pair, the label shows IPR_UNIT times their
            // summed count and turns visible; otherwise it shows the fallback string and starts
            // hidden.
            if (currentStepIPRSumData.TryGetValue(toothPair, out var ipr))
            {
                int iprCount = GetIPRCount(ipr);
                strText = (TreatmentIPRInfo.IPR_UNIT * iprCount).ToString(StringTable.GetString375());
                iprVM.VisibilityToggle.IsOn = true;
            }
            else
            {
                strText = StringTable.GetString376();
                iprVM.VisibilityToggle.IsOn = false;
            }

            // DistanceText repeats the label text for the tooltip on click.
            iprVM.ValueText.SmartStrings = new string[] { strText, stepCounts.ToString() };
            //点击某个矩形框时的tips提示信息
            iprVM.DistanceText.Text = strText;
            #endregion
            this.IprItems.Add(iprVM);
        }
    }

    /// <summary>
    /// 按牙对填充 IPR 列表及模型标签数据（第四套显示参数）。
    /// </summary>
    /// <param name="setPlanCount"></param>
    /// <param name="currentStep"></param>
    /// <param name="modelType"></param>
    internal void PopulateIprItemsSetFour(int setPlanCount, TreatmentStepInfo currentStep, ModelType modelType)
    {
        // The fourth set runs the same steps as the second with its own strings and numbers.
        this.IprItems.Clear();

        var currentStepIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, false);
        var futureAllIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, true);
        var currentStepIPRSumData = GetCurrentStepAndPreviousIPRTotalData(currentStep);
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

            // Null when the all-steps lookup fails; GetIPRCount then returns 0.
            int futureIPRCount = GetIPRCount(futureIprList);

            int currentIPRCount = GetIPRCount(currentIPRList);
            iprVM.ToothNumberText.Text = (TreatmentIPRInfo.IPR_UNIT * futureIPRCount).ToString(StringTable.GetString378());

            iprVM.NoteText.Text = (TreatmentIPRInfo.IPR_UNIT * currentIPRCount).ToString(StringTable.GetString379());
            //构建模型上的标签
            #region 构建模型标签数据
            var (iprBoxLeft, iprBoxRight) = CaculateBoxCenters(currentStep, tNum1, tNum2, -5261, -8555, out Vector3d iprDirection);
            // Both weights are negative here, so the normalized direction is the opposite of the
            // one the same positive magnitudes would give.
            iprVM.Point1 = iprBoxLeft;
            iprVM.Point2 = iprBoxRight;
            iprVM.Direction = iprDirection;
            iprVM.Size = -1326;
            string strText = StringTable.GetString380();

            // Same visibility rule as the other sets: the toggle is on only for pairs with IPR in
            // the current step itself.
            if (currentStepIPRSumData.TryGetValue(toothPair, out var ipr))
            {
                int iprCount = GetIPRCount(ipr);
                strText = (TreatmentIPRInfo.IPR_UNIT * iprCount).ToString(StringTable.GetString381());
                iprVM.VisibilityToggle.IsOn = true;
            }
            else
            {
                strText = StringTable.GetString382();
                iprVM.VisibilityToggle.IsOn = false;
            }

            // stepCounts is computed once per call and shared by every item.
            iprVM.ValueText.SmartStrings = new string[] { strText, stepCounts.ToString() };
            //点击某个矩形框时的tips提示信息
            iprVM.DistanceText.Text = strText;
            #endregion
            this.IprItems.Add(iprVM);
        }
    }
}
