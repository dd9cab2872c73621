/*
 * Defines the command objects handed to CommandInvoker and the handlers that run them.
 * ActionCommand runs a synchronous delegate, AsyncActionCommand awaits an asynchronous one, and
 * CommandSequence groups commands to run one after another.
 */
using Cysharp.Threading.Tasks;
using System;

namespace Talmero.App
{
    public class CommandSequence : ICommand
    {
        public bool   Logging => false;
        public string Log     => "";
        
        public ICommand[] Commands { get; }
        
        /// <summary>
        /// Nested sequences are flattened and null entries dropped, so Commands holds only
        /// non-sequence commands. Each sequence is already flat when built, so one level of
        /// AddRange is enough. Example: (a, (b, null, c), null) yields [a, b, c].
        /// </summary>
        public CommandSequence(params ICommand[]  commands)
        {
            var ls = new System.Collections.Generic.List<ICommand>(commands.Length);
            foreach (var c in commands)
            {
                if (c is CommandSequence rc)
                    ls.AddRange(rc.Commands);
                else if (c != null)
                    ls.Add(c);
            }
            this.Commands = ls.ToArray();
        }
    }

    // Action을 실행하는 명령
    public class ActionCommand : ICommand
    {
        public bool Logging { get; private set; }
        public System.Action Action { get; private set; }
        public string Log { get; private set; } = "";

        /// <summary>
        /// Without a log text, Logging stays false and Log stays empty, so the invoker writes
        /// nothing for this command.
        /// </summary>
        public ActionCommand(System.Action action)
        {
            Action = action;
        }

        /// <summary>
        /// Logging turns on only for a non-empty log; a null log leaves Log null and Logging false.
        /// </summary>
        public ActionCommand(System.Action action, string log)
        {
            Action = action;
            Log = log;
            Logging = !string.IsNullOrEmpty(log);
        }

        public static ActionCommand Create(System.Action action, string log = null)
        {
            return new ActionCommand(action, log);
        }
    }
    public class ActionHandler : ICommandHandler<ActionCommand>
    {
        public UniTask Handle(ActionCommand command)
        {
            // A null Action is treated as a no-op that finishes at once.
            command.Action?.Invoke();
            return UniTask.CompletedTask;
        }
    }

    // 비동기 Func<UniTask>를 실행하는 명령
    public class AsyncActionCommand : ICommand
    {
        public bool Logging { get; private set; }
        public Func<UniTask> AsyncAction { get; set; }
        public string Log { get; private set; } = "";

        public AsyncActionCommand(Func<UniTask> asyncAction)
        {
            AsyncAction = asyncAction;
        }

        public AsyncActionCommand(Func<UniTask> asyncAction, string log)
        {
            AsyncAction = asyncAction;
            Logging = !string.IsNullOrEmpty(log);
            Log = log;
        }
    }

    public class AsyncActionHandler : ICommandHandler<AsyncActionCommand>
    {
        public UniTask Handle(AsyncActionCommand command)
        {
            // A null AsyncAction yields an already finished task instead of throwing.
            return command.AsyncAction?.Invoke() ?? UniTask.CompletedTask;
        }
    }
}
