/*
 * Carries a simulation control request from a caller to its handler: the target view model, the
 * action, an optional treatment step and a playback speed. The private constructor forces callers
 * to use the static factories. These differ only in which properties they set. The general
 * factories take any action and speed, the step factories fix the action to SelectStep, and the
 * speed factories fix it to ChangeSpeed.
 */
using Talmero.App;

//----------------------------------------------------------
//  SimulationCommand
//----------------------------------------------------------

/// <summary>
/// シミュレーションを制御するコマンド
/// </summary>
public class SimulationCommand : ViewCommandBase
{
    /// <summary>
    /// 受け付けているコマンドタイプの定義
    /// </summary>
    public enum SimulationCommandType
    {
        /// <summary>
        /// 初期化
        /// </summary>
        Initial,

        /// <summary>
        /// 一段戻る
        /// </summary>
        Backward,

        /// <summary>
        /// 再生
        /// </summary>
        Play,

        /// <summary>
        /// 一段進む
        /// </summary>
        Forward,

        /// <summary>
        /// 最終
        /// </summary>
        Final,

        /// <summary>
        /// 再生速度の変更
        /// </summary>
        ChangeSpeed,

        /// <summary>
        /// 特定の治療工程を選択
        /// </summary>
        SelectStep,

        /// <summary>
        /// 全てのアニメーションを停止
        /// </summary>
        StopAllAnimations
    }

    /// <summary>
    /// 対象のシミュレーション
    /// </summary>
    public SimulationViewModel Target { get; private set; }

    /// <summary>
    /// 受け付けているコマンドタイプ
    /// </summary>
    public SimulationCommandType CommandType { get; private set; }

    /// <summary>
    /// 選択中の治療工程
    /// </summary>
    public TreatmentStepInfo Step { get; private set; }

    /// <summary>
    /// 再生速度
    /// </summary>
    public float Speed { get; private set; } = 1f;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    private SimulationCommand() { }

    /// <summary>
    /// シミュレーション の制御
    /// </summary>
    /// <param name="view">対象のシミュレーション</param>
    /// <param name="cmd">シミュレーションコマンドタイプ</param>
    /// <param name="speed">再生速度(初期値を1)</param>
    /// <returns></returns>
    public static SimulationCommand Create(SimulationViewModel view,
        SimulationCommandType cmd,
        float speed = 1f)
    {
        // Step stays null here, so a SelectStep passed to Create carries no step; a step factory
        // is needed for that.
        return new SimulationCommand()
        {
            Target = view,
            CommandType = cmd,
            Speed = speed,
        };
    }

    public static SimulationCommand CreateSelectStep(
        SimulationViewModel view,
        TreatmentStepInfo info)
    {
        // Speed is not set, so it keeps its initializer value of 1.
        return new SimulationCommand()
        {
            Target = view,
            CommandType = SimulationCommandType.SelectStep,
            Step = info,
        };
    }

    /// <summary>
    /// Sets the same three properties as Create, from the same arguments.
    /// </summary>
    public static SimulationCommand CreateWithDelay(
        SimulationViewModel view,
        SimulationCommandType cmd, float speed = 1f)
    {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = cmd,
            Speed = speed,
        };
    }

    /// <summary>
    /// Builds the same command as CreateSelectStep from the given step.
    /// </summary>
    public static SimulationCommand CreateSelectStepByName(
        SimulationViewModel view,
        TreatmentStepInfo info)
    {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = SimulationCommandType.SelectStep,
            Step = info,
        };
    }

    /// <summary>
    /// Builds the same command as CreateSelectStep, storing the step object itself.
    /// </summary>
    public static SimulationCommand CreateSelectStepAt(
        SimulationViewModel view,
        TreatmentStepInfo info)
    {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = SimulationCommandType.SelectStep,
            Step = info,
        };
    }

    /// <summary>
    /// Sets the same three properties as Create, from the same arguments.
    /// </summary>
    public static SimulationCommand CreateWithPause(
        SimulationViewModel view,
        SimulationCommandType cmd, float speed = 1f)
    {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = cmd,
            Speed = speed,
        };
    }

    /// <summary>
    /// The action is fixed to ChangeSpeed, so the new rate travels in Speed while Step stays null.
    /// </summary>
    public static SimulationCommand CreateSpeedChange(
        SimulationViewModel view,
        float speed)
    {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = SimulationCommandType.ChangeSpeed,
            Speed = speed,
        };
    }

    /// <summary>
    /// Sets the same three properties as Create, from the same arguments.
    /// </summary>
    public static SimulationCommand CreateWithDuration(
        SimulationViewModel view,
                    SimulationCommandType cmd,
        float speed = 1f)
        {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = cmd,
            Speed = speed,
        };
    }

    /// <summary>
    /// Sets the same three properties as Create, from the same arguments.
    /// </summary>
    public static SimulationCommand CreateWithOffset(
        SimulationViewModel view,
                    SimulationCommandType cmd,
        float speed = 1f)
        {
        return new SimulationCommand()
        {
            Target = view,
            CommandType = cmd,
            Speed = speed,
        };
    }

    public static SimulationCommand CreateSpeedChangeScaled(
        SimulationViewModel view, float speed)
    {
        // Builds the same command as CreateSpeedChange, storing the speed exactly as given.
        return new SimulationCommand()
        {
            Target = view,
            CommandType = SimulationCommandType.ChangeSpeed,
            Speed = speed,
        };
    }
}
