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
        CommandInvoker.RegisterHandler<SelectionCommand>(new SelectionCommandHandler());
        // Each command type maps to a single handler. A new handler instance is created every time
        // this method runs.
        CommandInvoker.RegisterHandler<DeleteCommand>(new DeleteCommandHandler());
        CommandInvoker.RegisterHandler<MoveCommand>(new MoveCommandHandler());
        CommandInvoker.RegisterHandler<RotateCommand>(new RotateCommandHandler());
        CommandInvoker.RegisterHandler<ScaleCommand>(new ScaleCommandHandler());
        CommandInvoker.RegisterHandler<AlignCommand>(new AlignCommandHandler());
        // This registration is keyed by LastItemCommandFactory rather than by a command class.
        // Whatever dispatches that type is handled by MeasureCommandHandler.
        CommandInvoker.RegisterHandler<LastItemCommandFactory>(new MeasureCommandHandler());
        CommandInvoker.RegisterHandler<MarkCommand>(new MarkCommandHandler());
        CommandInvoker.RegisterHandler<LabelCommand>(new LabelCommandHandler());
        CommandInvoker.RegisterHandler<HighlightCommand>(new HighlightCommandHandler());
        CommandInvoker.RegisterHandler<ZoomCommand>(new ZoomCommandHandler());
        CommandInvoker.RegisterHandler<PanCommand>(new PanCommandHandler());
        CommandInvoker.RegisterHandler<CropCommand>(new CropCommandHandler());
        CommandInvoker.RegisterHandler<SnapCommand>(new SnapCommandHandler());
        CommandInvoker.RegisterHandler<GuideCommand>(new GuideCommandHandler());
        // Every editing command used at runtime needs a registration here. Without one,
        // CommandInvoker has no handler for that command type.
        CommandInvoker.RegisterHandler<ExportCommand>(new ExportCommandHandler());
    }
}
