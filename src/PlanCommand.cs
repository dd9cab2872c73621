// 계획 비교 화면 액션 커맨드.

public class PlanCommand : ViewCommandBase
{
    /// <summary>
    /// Only meaningful when Action is CompareToggle.
    /// </summary>
    public bool CompareChecked { get; private set; }

    /// <summary>
    /// Static factory method that creates a command with Action = CompareToggle
    /// </summary>
    public static PlanCommand CreateCompareToggle(bool value)
    {
        return new PlanCommand
        { Action = PlanAction.CompareToggle, CompareChecked = value };
    }

    /// <summary>
    /// Only set when Action is ItemSelect, and null otherwise.
    /// </summary>
    public TreatmentPlanItemViewModel SelectedItem { get; private set; }

    public static PlanCommand CreateItemSelect(TreatmentPlanItemViewModel item)
    {
        return new PlanCommand { Action = PlanAction.ItemSelect, SelectedItem = item };
    }

    public enum PlanAction
    {
        /// <summary>
        /// None is the default value for a command built without one of the factories.
        /// </summary>
        None,
        CompareToggle, // 계획 비교
        ItemSelect // 아이템 선택
    }

    public PlanAction Action { get; private set; }

    /// <summary>
    /// Builds the same command as CreateCompareToggle, with Action CompareToggle and the given
    /// value.
    /// </summary>
    public static PlanCommand CreateCompareState(bool value)
    {
        return new PlanCommand { Action = PlanAction.CompareToggle, CompareChecked = value };
    }
}
