/*
 * Reacts to the plan list's item toggles and its compare button by changing which plan headers are
 * shown, which view slot each uses and which toggles can be pressed. planHeaders holds the shown
 * headers, and SelectedStepIndex serves as a header's slot, with -1 for none.
 * InteractableToggle.IsOn is the compare-mode flag: HandleCompareToggle sets it and
 * HandleItemSelect reads it. Outside compare mode a selection makes its plan the one that is
 * shown; in compare mode headers are toggled one by one, and toggling on more is blocked once four
 * are on. Step and display changes are sent as further commands and awaited in order.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class PlanCommandHandler : ICommandHandler<PlanCommand>
{
    /// <summary>
    /// Actions other than CompareToggle and ItemSelect are ignored.
    /// </summary>
    public UniTask Handle(PlanCommand command)
    {
        if (command.Action == PlanCommand.PlanAction.CompareToggle)
        {
            return HandleCompareToggle(command);
        }

        if (command.Action == PlanCommand.PlanAction.ItemSelect)
        {
            return HandleItemSelect(command);
        }

        return UniTask.CompletedTask;
    }

    private int GetShowItemCount(TreatmentPlanListViewModel planListVM)
    {
        return planListVM.planHeaders.Count;
    }

    /// <summary>
    /// Returns the lowest slot number not taken by any shown header; negative indices are not
    /// counted. Example: indices 0, 1 and 3 give 2, and an empty list gives 0.
    /// </summary>
    private int GetNextDispSlot(IList<SimulationViewModel> displayed)
    {
        var usedSlot = new HashSet<int>();

        foreach (var item in displayed)
        {
            if (item.SelectedStepIndex >= 0)
            {
                usedSlot.Add(item.SelectedStepIndex);
            }
        }

        // 0 から見て使われていない最小番号を返す
        var slot = 0;
        while (usedSlot.Contains(slot))
        {
            slot++;
        }

        return slot;
    }

    /// <summary>
    /// OnToggleValueChanged(for item)
    /// </summary>
    public async UniTask HandleItemSelect(PlanCommand command)
    {
        var planListVM = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>();
        var treatmentVM = ViewModelManager.Instance.GetViewModel<TreatmentViewModel>();
        var itemsMemberItems = planListVM.plans;
        var showDatas = planListVM.planHeaders;

        // Select mode: every other plan is switched off, and the chosen plan becomes the shown
        // one.
        if (!planListVM.InteractableToggle.IsOn)
        {
            // 選択された項目以外をoffにする
            foreach (var foot in itemsMemberItems)
            {
                if (foot != command.SelectedItem)
                {
                    // A header that was on first gets a step selection by name with a null name,
                    // and only then are its toggle, screen mode and slot reset.
                    if (foot.PlanHeader.AutoPlayToggle.IsOn)
                    {
                        var footCommand = SimulationCommand.CreateSelectStepByName(foot.PlanHeader, null);
                        await CommandInvoker.InvokeCommand(footCommand);
                    }
                    foot.PlanHeader.AutoPlayToggle.IsOn = false;
                    foot.PlanHeader.ScreenMode = SimulationViewModel.ScreenType.None;
                    foot.PlanHeader.SelectedStepIndex = -1;
                    foot.PlanToggleButton.IsOn = false;
                }
            }

            // 表示中でなければ選択項目だけを表示する
            if (showDatas.Find(x => x == command.SelectedItem.PlanHeader) == null)
            {
                var selectedHeader = command.SelectedItem.PlanHeader;

                showDatas.Clear();
                showDatas.Add(selectedHeader);
                selectedHeader.AutoPlayToggle.IsOn = true;
                // 永続状態
                selectedHeader.ScreenMode = SimulationViewModel.ScreenType.None;
                selectedHeader.SelectedStepIndex = 0;
                command.SelectedItem.PlanToggleButton.IsOn = true;

                // Runs the header's selected step when it has one, and falls back to a selection
                // by name with null otherwise.
                var selectedStep = selectedHeader.GetSelectedStep();
                ICommand stepCommand;
                if (selectedStep != null)
                {
                    stepCommand = selectedStep.CreateStepAction();
                }
                else
                {
                    stepCommand = SimulationCommand.CreateSelectStepByName(selectedHeader, null);
                }
                await CommandInvoker.InvokeCommand(stepCommand);

                // The current layout is reapplied so the display is rebuilt around the newly shown
                // plan. Single view is used when neither dual nor multi view is on.
                if (treatmentVM.DualViewToggle.IsOn)
                {
                    await CommandInvoker.InvokeCommand(new DisplayStateCommand(DisplayStateChangeKind.DualView));
                }
                else if (treatmentVM.MultiViewToggle.IsOn)
                {
                    await CommandInvoker.InvokeCommand(new DisplayStateCommand(DisplayStateChangeKind.MultiView));
                }
                else
                {
                    await CommandInvoker.InvokeCommand(new DisplayStateCommand(DisplayStateChangeKind.SingleView));
                }
            }

            var selectedItem = command.SelectedItem;
            // Titles and footer are updated on every selection, even when the plan was already
            // shown. Subtitle and title get the same stage label, and the footer locale depends on
            // whether the item has a parent.
            var stageLabel = TreatmentPlanHelper.FormatStageLabel(selectedItem.PlanInfo, false);
            planListVM.SubtitleText.PlainTextMode = false;
            planListVM.SubtitleText.SmartStrings = new string[] { stageLabel };
            planListVM.TitleText.PlainTextMode = false;
            planListVM.TitleText.SmartStrings = new string[] { stageLabel };
            planListVM.FooterText.PlainTextMode = false;
            planListVM.FooterText.LocaleOverride = true;
            var (localeTable, localeKey) = AppVariants.ResolveNamePair(selectedItem.HasParent);
            planListVM.FooterText.SetLocale(localeTable, localeKey);
        }
        else
        {
            // Compare mode: only this header's toggle flips, and the other shown headers stay as
            // they are.
            var item = command.SelectedItem.PlanHeader;
            var showFlag = item.AutoPlayToggle.IsOn;

            item.AutoPlayToggle.IsOn = !showFlag;

            // 非表示
            if (showFlag)
            {
                // Hiding empties the header's slot by setting its index to -1 before the header
                // leaves the shown list.
                var command2 = SimulationCommand.CreateSelectStepByName(item, null);
                await CommandInvoker.InvokeCommand(command2);

                item = command.SelectedItem.PlanHeader;
                // 永続状態
                item.ScreenMode = SimulationViewModel.ScreenType.None;
                item.SelectedStepIndex = -1;

                // ここで削除
                showDatas.Remove(item);
            }
            // 表示
            else
            {
                // アイテムが非表示→表示に変わるタイミングの時
                // 必ず追加される
                showDatas.Add(item);

                // 永続状態
                item.ScreenMode = SimulationViewModel.ScreenType.SingleCompareView;
                // The search runs over the shown list with this header already in it, so the
                // header's own index counts only if it is already 0 or more.
                item.SelectedStepIndex = GetNextDispSlot(showDatas);

                var selectedStep = item.GetSelectedStep();
                if (selectedStep != null)
                {
                    await CommandInvoker.InvokeCommand(selectedStep.CreateStepAction());
                }
                else
                {
                    var command3 = SimulationCommand.CreateSelectStepByName(item, null);
                    await CommandInvoker.InvokeCommand(command3);
                }
            }

            // Counts the plans whose toggle is on. Each off toggle can then be pressed only while
            // fewer than four are on. Example: with four on the rest are locked, and hiding one
            // leaves three and unlocks them.
            var onCount = 0;
            foreach (var plan in itemsMemberItems)
            {
                if (plan.PlanHeader.AutoPlayToggle.IsOn)
                {
                    onCount++;
                }
            }

            // 4つ表示している間は残りの項目を選べない
            foreach (var plan in itemsMemberItems)
            {
                if (plan.PlanHeader.AutoPlayToggle.IsOn == false)
                {
                    plan.PlanHeader.AutoPlayToggle.Interactable = onCount < 4;
                }
            }
        }

        // The compare button can be pressed only while at least one header is shown, which matches
        // the early return in HandleCompareToggle.
        planListVM.InteractableToggle.Interactable = GetShowItemCount(planListVM) > 0;
    }

    /// <summary>
    /// OnToggleValueChanged(for CompareButton)
    /// </summary>
    public async UniTask HandleCompareToggle(PlanCommand command)
    {
        var planListVM = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>();
        var treatmentVM = ViewModelManager.Instance.GetViewModel<TreatmentViewModel>();

        // With nothing shown, the compare switch changes no state at all.
        if (GetShowItemCount(planListVM) == 0)
        {
            return;
        }

        var renderTarget = command.Presenter.Context;

        // 比較モードをON/OFFする際に、既存の表示パネルを初期化する
        var withCompareMode = command.CompareChecked;

        // Entering compare mode forces single view first. The multi and dual view toggles stay
        // locked for as long as compare mode is on.
        if (withCompareMode)
        {
            // Displayは常にSingleView
            var command1 = new DisplayStateCommand(DisplayStateChangeKind.SingleView);
            await CommandInvoker.InvokeCommand(command1);
        }

        planListVM.ActiveButton = withCompareMode ? ButtonType.Compare : ButtonType.Select;

        // 比較中は表示切替できない
        treatmentVM.MultiViewToggle.Interactable = !withCompareMode;
        treatmentVM.DualViewToggle.Interactable = !withCompareMode;

        // 比較モードボタンの状態
        planListVM.InteractableToggle.IsOn = withCompareMode;

        var showDatas = planListVM.planHeaders;

        // 比較モード取り扱い
        if (withCompareMode)
        {
            // The first shown header stays on in compare mode, takes slot 0, and has its toggle
            // locked so it cannot be hidden.
            if (showDatas.Count > 0)
            {
                var targetSuccessor = showDatas[0];
                targetSuccessor.AutoPlayToggle.IsOn = true;
                targetSuccessor.AutoPlayToggle.Interactable = false;

                // 永続状態
                targetSuccessor.ScreenMode = SimulationViewModel.ScreenType.SingleCompareView;
                targetSuccessor.SelectedStepIndex = 0;
            }
        }
        else
        {
            // showItems の 1 項目目を除いてここでremoveして、深いレイヤーを作っておいた項目が表示されないようにしておく
            if (showDatas.Count > 0)
            {
                // Leaving compare mode keeps only the first header, and a compare view on it is
                // turned back into single view. Every other header has its slot emptied, its index
                // set to -1 and its toggle turned off, and RemoveRange then drops it. Example:
                // three shown headers leave one.
                var targetSuccessor = showDatas[0];
                targetSuccessor.AutoPlayToggle.IsOn = true;
                if (targetSuccessor.ScreenMode == SimulationViewModel.ScreenType.SingleCompareView)
                {
                    targetSuccessor.ScreenMode = SimulationViewModel.ScreenType.SingleView;
                }

                for (int i = 1; i < showDatas.Count; i++)
                {
                    var target = showDatas[i];
                    target.ScreenMode = SimulationViewModel.ScreenType.None;
                    // 比較モードでもう一つ表示していたものは深いレイヤーを作っているので下げておく
                    if (target.SelectedStepIndex != -1)
                    {
                        renderTarget.ApplyStepToSlot(null, target.SelectedStepIndex, ViewType.None);
                    }
                    target.SelectedStepIndex = -1;
                    target.AutoPlayToggle.IsOn = false;
                }

                // 初期化
                showDatas.RemoveRange(1, showDatas.Count - 1);
            }

            // All item toggles become pressable again, which undoes both the four-item lock and
            // the lock on the first header.
            foreach (var itemChild in planListVM.plans)
            {
                itemChild.PlanHeader.AutoPlayToggle.Interactable = true;
            }
        }
    }
}
