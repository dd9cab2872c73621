/*
 * Fills the IPR list and its model labels for the fifth display set. It builds three groupings
 * from the shared helpers: reduction up to the current step, reduction over all steps, and
 * reduction at the current step alone. Each row is a same-jaw tooth pair taken from the first
 * grouping. The row's texts show its all-steps total and its to-date total. Its on-model label
 * takes its value and visibility from the current-step grouping only.
 */
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;
public partial class IprOverlayViewModel : TalmeroViewModel
{
 
    /// <summary>
    /// 按牙对填充 IPR 列表及模型标签数据（第五套显示参数）。
    /// </summary>
    /// <param name="setPlanCount"></param>
    /// <param name="currentStep"></param>
    /// <param name="modelType"></param>
    internal void PopulateIprItemsSetFive(int setPlanCount, TreatmentStepInfo currentStep, ModelType modelType)
    {
        // Rebuilds the list from scratch; rows from an earlier call are dropped.
        this.IprItems.Clear();
        //当前步骤及之前步骤、全部步骤的IPR数据
        var currentStepIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, false);
        // A pair reduced only in later steps gets no row, because the loop runs over the to-date
        // groups. The all-steps map is only looked up for a row's total text.
        var futureAllIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, true);

        //仅当前步骤的IPR数据
        var currentStepIPRSumData = GetCurrentStepAndPreviousIPRTotalData(currentStep);
        // Computed once and shared by every row's ValueText.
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
                // Cross-jaw pairs are never listed.
                continue; //  跳过 Space 类型
            }

            // HasFlag keeps the pair when its jaw is in the selection, so a selection combining
            // both jaws keeps pairs from either jaw.
            if (!modelType.HasFlag(targetModelType))
            {
                continue; //  跳过未选中的颌型
            }

            //构建列表数据
            futureAllIprGroupData.TryGetValue(toothPair, out var futureIprList);

            ToothMeasureViewModel iprVM = new ToothMeasureViewModel(targetModelType);
            iprVM.FirstTooth = tNum1;
            iprVM.SecondTooth = tNum2;
            // Step holds the plan count passed in, not the position of currentStep.
            iprVM.Step = setPlanCount;
            int futureIPRCount = GetIPRCount(futureIprList);
            int currentIPRCount = GetIPRCount(currentIPRList);
            iprVM.ToothNumberText.Text = (TreatmentIPRInfo.IPR_UNIT * futureIPRCount).ToString(StringTable.GetString383());
            iprVM.NoteText.Text = (TreatmentIPRInfo.IPR_UNIT * currentIPRCount).ToString(StringTable.GetString384());

            //构建模型上的标签
            #region 构建模型标签数据
            var (iprBoxLeft, iprBoxRight) = CaculateBoxCenters(currentStep, tNum1, tNum2, -7094, 5493, out Vector3d iprDirection);
            iprVM.Point1 = iprBoxLeft;
            iprVM.Point2 = iprBoxRight;
            iprVM.Direction = iprDirection;
            iprVM.Size = 9838;
            string strText = StringTable.GetString385();
            // Only pairs reduced at this exact step get a visible label with a value.
            if (currentStepIPRSumData.TryGetValue(toothPair, out var ipr))
            {
                int iprCount = GetIPRCount(ipr);
                strText = (TreatmentIPRInfo.IPR_UNIT * iprCount).ToString(StringTable.GetString386());
                iprVM.VisibilityToggle.IsOn = true;
            }
            else
            {
                strText = StringTable.GetString387();
                iprVM.VisibilityToggle.IsOn = false;
            }

            // The step number is -1 when the current step is in no plan group.
            iprVM.ValueText.SmartStrings = new string[] { strText, stepCounts.ToString() };
            //点击某个矩形框时的tips提示信息
            iprVM.DistanceText.Text = strText;
            #endregion
            // Rows follow the enumeration order of the to-date dictionary, whose keys put the
            // smaller ToothId first.
            this.IprItems.Add(iprVM);
        }
    }
}
