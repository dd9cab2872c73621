/*
 * Pairs each command type with the handler object that CommandInvoker dispatches it to. Each
 * registration creates a new handler instance. The list covers undo/redo, the plain and async
 * delegate commands, and the scene-editing commands, all registered in one call.
 */
using Talmero.App;

/// <summary>
/// Unity 命令初始化器
/// 负责注册命令处理器
/// </summary>
public static class CommandHandlerRegistry
{
    /// <summary>
    /// 注册默认命令处理器
    /// </summary>
    public static void RegisterDefaultCommandHandlers()
    {
        // 注册 Undo/Redo 命令处理器
        CommandInvoker.RegisterHandler<UndoRedoCommand>(new UndoRedoHandler());

        // 注册 ActionCommand 处理器（委托命令，用于避免为简单操作创建新类）
        CommandInvoker.RegisterHandler<ActionCommand>(new ActionHandler());

        // 注册 AsyncActionCommand 处理器（异步委托命令）
        CommandInvoker.RegisterHandler<AsyncActionCommand>(new AsyncActionHandler());

        // 注册场景编辑命令处理器
        CommandInvoker.RegisterHandler<ChangeCanvasCommand>(new ChangeCanvasCommandHandler());
        // Matching goes by the generic command type, not by name, so FlagCommand goes to
        // OrthoImportHandler exactly as written here.
        CommandInvoker.RegisterHandler<FlagCommand>(new OrthoImportHandler());
        // TreatmentMoveCommand and EditToothMoveCommandHandler have unrelated names. Only this
        // line ties them together, so search by the command type when tracing dispatch.
        CommandInvoker.RegisterHandler<TreatmentMoveCommand>(new EditToothMoveCommandHandler());
        CommandInvoker.RegisterHandler<DisplayStateCommand>(new DisplayStateCommandHandler());
        CommandInvoker.RegisterHandler<ToggleFunctionCommand>(new ToggleFunctionCommandHandler());
        CommandInvoker.RegisterHandler<ModelViewCommand>(new ModelViewCommandHandler());
        CommandInvoker.RegisterHandler<PlanCommand>(new PlanCommandHandler());
        CommandInvoker.RegisterHandler<AttachEditCommand>(new AttachEditCommandHandler());
        CommandInvoker.RegisterHandler<UpdateCommand>(new UpdateCommandHandler());
        CommandInvoker.RegisterHandler<EditIprCommand>(new EditIprCommandHandler());
        // SimulationCommand is handled by TreatmentSimulationCommandHandler. The type argument
        // decides the route, whatever the handler class is called.
        CommandInvoker.RegisterHandler<SimulationCommand>(new TreatmentSimulationCommandHandler());
        CommandInvoker.RegisterHandler<AttachMoveCommand>(new AttachMoveCommandHandler());
        CommandInvoker.RegisterHandler<PlanEditCommand>(new PlanEditCommandHandler());
        CommandInvoker.RegisterHandler<ThemeLocaleCommand>(new ThemeLocaleCommandHandler());
        // SilentCommand is served by ProgressCommandHandler. This is another pairing that only
        // this call establishes.
        CommandInvoker.RegisterHandler<SilentCommand>(new ProgressCommandHandler());
    }
}
