/*
 * Carries a canvas name and an active flag through the command pipeline, and its handler passes
 * both to TalmeroCanvas.ChangeCanvas.
 */
using Cysharp.Threading.Tasks;
using Talmero.App;
using StringTables;

public class ChangeCanvasCommand : ICommand
{
    public string Log => StringTable.GetString30();
    public CanvasName CanvasName { get; private set; }

    public bool IsActive { get; private set; }

    public bool Logging { get; set; } = true;

    public ChangeCanvasCommand(CanvasName canvasName, bool isActive)
    {
        CanvasName = canvasName;
        IsActive = isActive;
    }
}

public class ChangeCanvasCommandHandler : ICommandHandler<ChangeCanvasCommand>
{
    public async UniTask Handle(ChangeCanvasCommand command)
    {
        // Awaited, so the handler's task completes only once the canvas change has finished.
        await TalmeroCanvas<CanvasName>.ChangeCanvas(command.CanvasName, command.IsActive);
    }
}
