/*
 * Builds the IPR (enamel reduction) overlay items for the third display set, and holds the
 * grouping and counting helpers that all four populate methods use. The populate method groups the
 * plan's IPR records by ordered tooth pair three times: cumulative up to the current step, across
 * all steps, and for the current step alone. For each pair that has IPR by the current step, it
 * makes one list item with three amounts. The whole-plan total and the cumulative amount go to the
 * list texts. The current-step amount, or a fallback string, goes to the model label. Label
 * positions come from CaculateBoxCenters, and the step number comes from
 * GetCurrentStepFatherNumber.
 */
using System;
using System.Collections.Generic;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;
using StringTables;

public partial class IprOverlayViewModel : TalmeroViewModel
{
    /// <summary>
    /// Weights that CaculateBoxCenters applies to the averaged tooth Z direction and Y direction
    /// before normalizing. If those two averaged axes are perpendicular unit vectors, the label
    /// direction is (16, 6)/√292 ≈ (0.936, 0.351) in them.
    /// </summary>
    private const double IprLabelAxisOffset = 16d;
    private const double IprLabelSideOffset = 6d;

    /// <summary>
    /// 按牙对填充 IPR 列表及模型标签数据（第三套显示参数）。
    /// </summary>
    internal void PopulateIprItemsSetThree(int setPlanCount, TreatmentStepInfo currentStep, ModelType modelType)
    {
        // Cleared first, so each call replaces the previous items instead of appending to them.
        this.IprItems.Clear();

        //当前步骤及之前步骤的数据
        var currentStepIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, false);
        //全部步骤的数据
        var futureAllIprGroupData = GetCurrentStepAndPreviousIPRData(currentStep, true);
        //仅当前步骤的数据
        var currentStepIPRSumData = GetCurrentStepAndPreviousIPRTotalData(currentStep);
        var stepCounts = GetCurrentStepFatherNumber(currentStep);

        // Only pairs with IPR at or before the current step get an item; a pair whose IPR appears
        // only in later steps is not listed.
        foreach (var (toothPair, currentIPRList) in currentStepIprGroupData)
        {
            var (tNum1, tNum2) = toothPair;

            // A pair whose teeth are not both upper or both lower gets no item.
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

            // With the default Upper | Lower both arches pass; with Upper alone, lower pairs are
            // dropped.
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

            // If the all-steps lookup failed, futureIprList is null and GetIPRCount gives 0.
            int futureIPRCount = GetIPRCount(futureIprList);

            int currentIPRCount = GetIPRCount(currentIPRList);
            // Example: a pair with counts 1 in step 1, 2 in the current step 3 and 1 in step 5
            // shows IPR_UNIT×4 here, IPR_UNIT×3 in NoteText and IPR_UNIT×2 on the model label.
            iprVM.ToothNumberText.Text = (TreatmentIPRInfo.IPR_UNIT * futureIPRCount).ToString(StringTable.GetString363());

            iprVM.NoteText.Text = (TreatmentIPRInfo.IPR_UNIT * currentIPRCount).ToString(StringTable.GetString363());
            
            //构建模型上的标签
            #region 构建模型标签数据
            var (iprBoxLeft, iprBoxRight) = CaculateBoxCenters(currentStep, tNum1, tNum2, IprLabelAxisOffset, IprLabelSideOffset, out Vector3d iprDirection);
            iprVM.Point1 = iprBoxLeft;
            iprVM.Point2 = iprBoxRight;
            iprVM.Direction = iprDirection;
            iprVM.Size = 15;
            string strText = StringTable.GetString30();

            // The label shows an amount and starts visible only when the current step itself has
            // IPR for this pair.
            if (currentStepIPRSumData.TryGetValue(toothPair, out var ipr))
            {
                int iprCount = GetIPRCount(ipr);
                strText = (TreatmentIPRInfo.IPR_UNIT * iprCount).ToString(StringTable.GetString363());
                iprVM.VisibilityToggle.IsOn = true;
            }
            else
            {
                strText = StringTable.GetString377();
                iprVM.VisibilityToggle.IsOn = false;
            }

            // The second entry is the step index found in the plan list, or -1 when the step isn't
            // listed there.
            iprVM.ValueText.SmartStrings = new string[] { strText, stepCounts.ToString() };
            //点击某个矩形框时的tips提示信息
            iprVM.DistanceText.Text = strText;
            #endregion
            this.IprItems.Add(iprVM);
        }
    }

    /// <summary>
    /// 按牙对汇总 IPR 信息：默认只包含从第一步到当前步骤的数据，
    /// bIncludeFutureSteps 为 true 时包含全部步骤。
    /// 返回类似字典结构：
    ///     (tooth1, tooth2) -> List<TreatmentIPRInfo>
    /// </summary>
    private Dictionary<(ToothId tNum1, ToothId tNum2), List<TreatmentIPRInfo>> GetCurrentStepAndPreviousIPRData(
        TreatmentStepInfo currentStep,
        bool bIncludeFutureSteps)
    {
        // 全部步骤
        List<TreatmentStepInfo> allSteps = currentStep.Staging.stepList;

        // 返回值： (tooth1, tooth2) -> IPRInfo list
        var iprGroups = new Dictionary<(ToothId, ToothId), List<TreatmentIPRInfo>>();

        foreach (var step in allSteps)
        {
            if (step.iprData.Count != 0)
            {
                foreach (var ipr in step.iprData)
                {
                    // Because the key is put in ascending order, records stored as (B, A) and as
                    // (A, B) land in one list.
                    ToothId t1 = ipr.tNum1;
                    ToothId t2 = ipr.tNum2;

                    // 保证 key 顺序稳定
                    var key = t1 < t2 ? (t1, t2) : (t2, t1);

                    if (!iprGroups.TryGetValue(key, out var list))
                    {
                        list = new List<TreatmentIPRInfo>();
                        iprGroups[key] = list;
                    }

                    list.Add(ipr);
                }
            }

            // The break comes after the step's records are added, so the current step is included.
            // If currentStep is not found by reference in stepList, the loop never breaks and
            // every step is gathered.
            if (!bIncludeFutureSteps && Object.ReferenceEquals(step, currentStep))
                break;
        }

        return iprGroups;
    }
    /// <summary>
    /// 按牙对汇总当前步骤自身的 IPR 信息。
    /// 返回类似字典结构：
    ///     (tooth1, tooth2) -> List<TreatmentIPRInfo>
    /// </summary>
    private Dictionary<(ToothId tNum1, ToothId tNum2), List<TreatmentIPRInfo>> GetCurrentStepAndPreviousIPRTotalData(TreatmentStepInfo currentStep)
    {
        var iprGroups = new Dictionary<(ToothId, ToothId), List<TreatmentIPRInfo>>();
        // A step with no records yields an empty dictionary, so every pair falls to the fallback
        // label.
        if (currentStep.iprData.Count == 0)
            return iprGroups;

        foreach (var ipr in currentStep.iprData)
        {
            ToothId t1 = ipr.tNum1;
            ToothId t2 = ipr.tNum2;

            // 保证 key 顺序稳定
            var key = t1 < t2 ? (t1, t2) : (t2, t1);

            if (!iprGroups.TryGetValue(key, out var list))
            {
                list = new List<TreatmentIPRInfo>();
                iprGroups[key] = list;
            }

            list.Add(ipr);
        }

        return iprGroups;
    }
    /// <summary>
    /// Adds IPRCount over all records; a null or empty list gives 0.
    /// </summary>
    private int GetIPRCount(List<TreatmentIPRInfo> list)
    {
        if (list == null) 
            return 0;
        int _totalCount = 0;
        foreach (var ipr in list)
        {
            _totalCount += ipr.IPRCount;
        }
        return _totalCount;
    }
}
