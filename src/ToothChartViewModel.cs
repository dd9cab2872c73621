/*
 * Builds the state for a full tooth chart. It creates one ToothViewModel for each id in
 * ToothId.permanentToothIdOrderedList and keeps them in a dictionary for lookup. It also sets up a
 * two-item mode dropdown; a click selects the item and then has TreatmentPlanHelper refresh the
 * tooth views.
 */
using Talmero.App;
using Talmero.Core;
using System.Collections.Generic;
using StringTables;


/// <summary>
/// 显示口腔中一套牙齿信息的vm
/// </summary>
public class ToothChartViewModel : TalmeroViewModel
{
    public readonly TalmeroDropdownVM ModeDropdown = new TalmeroDropdownVM();

    internal Dictionary<ToothId, ToothViewModel> ToothViewModels = new Dictionary<ToothId, ToothViewModel>();

    public ToothChartViewModel()
    {
        Visible = false;

        // This uses indexer assignment, so a repeated id in the list replaces the earlier view
        // model instead of throwing.
        foreach (var toothId in ToothId.permanentToothIdOrderedList)   //初始化数据背景表
        {
            ToothViewModels[toothId] = new ToothViewModel(toothId);
        }

        TalmeroDropdownItemVM item = ModeDropdown.AddItem();

        item.textVM.PlainTextMode = false;
        item.textVM.LocaleOverride = true;
        item.textVM.SetLocale(StringTable.GetString12(), StringTable.GetString436());

        item = ModeDropdown.AddItem();

        item.textVM.PlainTextMode = false;
        item.textVM.LocaleOverride = true;
        item.textVM.SetLocale(StringTable.GetString12(), StringTable.GetString437());

        // Item 0 is selected at start, before any click command is attached.
        ModeDropdown.SetSelectedItem(0);

        ModeDropdown.itemClickedCommand = (vm, itemVM) =>
        {
            return new ActionCommand(() =>
            {
                vm.SetSelectedItem(itemVM);

                TreatmentPlanHelper.RefreshToothViews();
            });
        };
    }

    /// <summary>
    /// 根据牙位获取对应单颗牙齿的vm
    /// </summary>
    public ToothViewModel GetToothViewModel(ToothId toothId)
    {
        // Ids that are not in the permanent list return null, so callers must check the result.
        if (ToothViewModels.TryGetValue(toothId, out var result))
        {
            return result;
        }

        return null;
    }
}
