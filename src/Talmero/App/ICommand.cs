/*
 * Commands carry a Logging flag and Log text, and handlers take one command type asynchronously
 * through UniTask, optionally returning a TResult.
 */
namespace Talmero.App
{
    public interface ICommand
    {
        bool   Logging { get; }
        string Log     { get; }
    }

    #region Command Handler

    public interface ICommandHandler<TCommand> where TCommand : ICommand
    {
        Cysharp.Threading.Tasks.UniTask Handle(TCommand command);
    }

    public interface ICommandHandler<TCommand, TResult> where TCommand : ICommand
    {
        Cysharp.Threading.Tasks.UniTask<TResult> Handle(TCommand command);
    }

    #endregion
}
