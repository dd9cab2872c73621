/*
 * Routes each command to a handler registered for its exact runtime type. Registration stores the
 * handler in one of two tables, no-result or result, along with a cached lambda that casts the
 * untyped handler and command back to their generic types and calls Handle. InvokeCommand looks
 * both up, logs when the command opts in, and awaits the handler. The non-generic form logs
 * failures instead of throwing, while InvokeCommand<TResult> throws and checks the returned type.
 * All tables are static, so registrations are shared program-wide until unregistered or cleared.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.Core;

namespace Talmero.App
{
    public static class CommandInvoker
    {
        /// <summary>
        /// Handler instances keyed by command type. The no-result and result tables are separate,
        /// so one command type can have an entry in each.
        /// </summary>
        private static readonly Dictionary<Type, object> _noResultHandler = new();
        private static readonly Dictionary<Type, object> _resultHandler   = new();

        // 핸들러별로 보관하는 메서드 캐시: (handlerInstance, command) -> UniTask
        private static readonly Dictionary<Type, Delegate> _execNoResult = new();
        /// <summary>
        /// Cached callers for result handlers. The result is boxed to object so every entry shares
        /// one delegate type, and InvokeCommand&lt;TResult&gt; converts it back.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, ICommand, UniTask<object>>> _execWithResult = new();

        /// <summary>
        /// Registering again for the same command type replaces both the handler and its cached
        /// caller, after a warning.
        /// </summary>
        public static void RegisterHandler<TCommand>(ICommandHandler<TCommand> handler) where TCommand : ICommand
        {
            var t = typeof(TCommand);
            if (_noResultHandler.ContainsKey(t))
                TalmeroDebug.LogWarning($"Handler for {t.Name} is already registered. Overwriting.");

            _noResultHandler[t] = handler;

            // 캐시: (obj, cmd) => handler.Handle((TCommand)cmd)
            _execNoResult[t] = new Func<object, ICommand, UniTask>((h, c) =>
                ((ICommandHandler<TCommand>)h).Handle((TCommand)c));
        }

        /// <summary>
        /// Follows the same replacement rule as the no-result overload, but also logs each
        /// registration.
        /// </summary>
        public static void RegisterHandler<TCommand, TResult>(ICommandHandler<TCommand, TResult> handler) where TCommand : ICommand
        {
            var t = typeof(TCommand);
            if (_resultHandler.ContainsKey(t))
                TalmeroDebug.LogWarning($"Handler for {t.Name} is already registered. Overwriting.");

            _resultHandler[t] = handler;

            // 캐시: (obj, cmd) => handler.Handle((TCommand)cmd)
            _execWithResult[t] = async (h, c) =>
            {
                return await ((ICommandHandler<TCommand, TResult>)h).Handle((TCommand)c);
            };

            TalmeroDebug.Log($"Handler registered: {t.Name}");
        }

        /// <summary>
        /// Removes the type from all four tables at once, so both handler kinds for it are gone.
        /// Removing a type that was never registered does nothing, since Dictionary.Remove just
        /// returns false.
        /// </summary>
        public static void UnregisterHandler<TCommand>() where TCommand : ICommand
        {
            var t = typeof(TCommand);
            _noResultHandler.Remove(t);
            _resultHandler.Remove(t);
            _execNoResult.Remove(t);
            _execWithResult.Remove(t);
            TalmeroDebug.Log($"Handler unregistered: {t.Name}");
        }

        /// <summary> 등록된 모든 커맨드 핸들러를 해제한다. </summary>
        public static void ClearAllHandlers()
        {
            _noResultHandler.Clear();
            _resultHandler.Clear();
            _execNoResult.Clear();
            _execWithResult.Clear();
            TalmeroDebug.Log("All handlers cleared");
        }

        /// <summary>
        /// Returns default (null for class handlers) when nothing is registered. If the stored
        /// handler is not a THandler, the cast throws InvalidCastException.
        /// </summary>
        public static THandler GetHandler<THandler,TCommand>() where THandler : ICommandHandler<TCommand> where TCommand : ICommand
        {
            var t = typeof(TCommand);
            if (_noResultHandler.TryGetValue(t, out var handler))
                return (THandler)handler;

            return default;
        }

        /// <summary>
        /// Looks only in the result table, so handlers registered without a result are not seen
        /// here.
        /// </summary>
        public static THandler GetHandler<THandler, TResult, TCommand>() 
            where THandler : ICommandHandler<TCommand, TResult> where TCommand : ICommand
        {
            var t = typeof(TCommand);
            if (_resultHandler.TryGetValue(t, out var handler))
                return (THandler)handler;

            return default;
        }

        /// <summary>
        /// Shared core for single commands. It throws on a null command or a missing handler and
        /// leaves logging of those errors to its callers.
        /// </summary>
        private static async UniTask InvokeCommandImpl(ICommand command)
        {
            if (command == null)
            {
                var err = "Command is null";
                TalmeroDebug.LogError($"InvokeCommand<T>: {err}");
                throw new InvalidOperationException(err);
            }

            // The runtime type is the key, so a handler registered for a base class or interface
            // is not found for a derived command.
            var commandType = command.GetType();

            // 1) 핸들러 + 캐시된 실행 delegate 가져오기
            if (!_noResultHandler.TryGetValue(commandType, out var handlerObj))
            {
                // Fallback when only a result handler exists: the command still runs, its result
                // is awaited and dropped, and a warning marks this path.
                if (_resultHandler.TryGetValue(commandType, out var handlerWithResult) &&
                    _execWithResult.TryGetValue(commandType, out var execWithResult))
                {
                    TalmeroDebug.LogWarning($"InvokeCommand: {commandType.Name} has only a result handler. Invoking it and discarding the result.");
                    LogCommand(command, commandType);
                    await execWithResult(handlerWithResult, command);
                    return;
                }
                throw new InvalidOperationException($"Handler not found for {commandType.Name}");
            }

            if (!_execNoResult.TryGetValue(commandType, out var exec))
            {
                throw new InvalidOperationException($"Method cache not found for {commandType.Name}");
            }

            // Logging happens only after a handler has been found, so commands without a handler
            // produce an error but no invoke log.
            LogCommand(command, commandType);

            // 2) 캐시된 람다 호출 → 내부적으로 (TCommand)cmd 형변환 후 handler.Handle 호출
            await ((Func<object, ICommand, UniTask>)exec)(handlerObj, command);
        }
        
        /// <summary>
        /// Writes nothing unless the command opts in through Logging. When a log text is present,
        /// it replaces the type name in the message.
        /// </summary>
        private static void LogCommand(ICommand command, Type commandType)
        {
            if (!command.Logging)
            {
                return;
            }

            if (string.IsNullOrEmpty(command.Log))
            {
                TalmeroDebug.Log($"InvokeCommand: {commandType.Name}");
            }
            else
            {
                TalmeroDebug.Log($"InvokeCommand: {command.Log}");
            }
        }

        /// <summary>
        /// Invokes the commands of a CommandSequence in order
        /// </summary>
        private static async UniTask InvokeRelayCommandImpl(CommandSequence relayCommand)
        {
            // Commands run strictly in order, each awaited before the next starts. A failure is
            // logged and the loop moves on, except RelayCommandStopException, which ends the
            // sequence and logs its message only if it has one.
            foreach (var cmd in relayCommand.Commands)
            {
                try
                {
                    await InvokeCommandImpl(cmd);
                }
                catch (InvalidOperationException e)
                {
                    TalmeroDebug.LogError($"InvokeCommand: {e.Message}");
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogError($"InvokeCommand: Handler not implemented for {cmd.GetType().Name}");
                }
                catch (RelayCommandStopException e)
                {
                    if (!string.IsNullOrEmpty(e.Message))
                    {
                        TalmeroDebug.Log($"InvokeCommand: RelayCommand stopped reason: {e.Message}");
                    }
                    break;
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"InvokeCommand: Exception in {cmd.GetType().Name}: {e}");
                }
            }
        }

        /// <summary>
        /// Never throws for handler errors: sequences go to the ordered runner, and for a single
        /// command every exception is caught and logged, with a stop exception swallowed silently.
        /// A null command reaches InvokeCommandImpl, and the InvalidOperationException it raises is
        /// logged here.
        /// </summary>
        public static async UniTask InvokeCommand(this ICommand command)
        {
            // RelayCommand는 별도 경로
            if (command is CommandSequence relay)
            {
                await InvokeRelayCommandImpl(relay);
                return;
            }

            try
            {
                await InvokeCommandImpl(command);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                TalmeroDebug.LogError($"InvokeCommand: {invalidOperationException}");
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogError($"InvokeCommand: Handler not implemented for {command.GetType().Name}");
            }
            catch (RelayCommandStopException)
            {
                // 조용히 중단
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"InvokeCommand: Exception in {command.GetType().Name}: {e}");
            }
        }

        /// <summary>
        /// Unlike InvokeCommand, errors reach the caller: a null command, a missing result handler,
        /// handler exceptions and a result of the wrong type all throw. Only result handlers are
        /// consulted.
        /// </summary>
        public static async UniTask<TResult> InvokeCommand<TResult>(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            var cmdType = command.GetType();

            if (!_resultHandler.TryGetValue(cmdType, out var handlerObj))
                throw new InvalidOperationException($"Handler not found for {cmdType.Name}");

            if (!_execWithResult.TryGetValue(cmdType, out var exec))
                throw new InvalidOperationException($"Handler for {cmdType.Name} does not return a result. Register with RegisterHandler<TCommand, TResult> and use InvokeCommand<TResult>.");

            if (command.Logging)
            {
                if (string.IsNullOrEmpty(command.Log))
                    TalmeroDebug.Log($"InvokeCommand<{typeof(TResult).Name}>: {cmdType.Name}");
                else
                    TalmeroDebug.Log($"InvokeCommand<{typeof(TResult).Name}>: {command.Log}");
            }

            // 캐시된 단일 호출 → object 반환
            var resultObj = await exec(handlerObj, command);

            // A null result is passed through when TResult can hold null. Otherwise it fails this
            // check and ends in the InvalidCastException below.
            if (resultObj == null && default(TResult) == null)
                return default;

            // For value types the pattern needs the exact boxed type. A handler registered with
            // int but invoked as InvokeCommand<long> returns a boxed int, which is not a long, so
            // it falls through to the exception.
            if (resultObj is TResult typed)
                return typed;

            // 호출부가 찾던 타입과 핸들러가 반환한 타입이 다를 때 (예: 서로 다른 TResult 변형으로 등록한 경우)
            string actualTypeName = resultObj?.GetType().Name ?? "null";
            throw new InvalidCastException(
                $"InvokeCommand<{typeof(TResult).Name}>: Handler for {cmdType.Name} returned {actualTypeName}, " +
                $"but {typeof(TResult).Name} was expected. Check that RegisterHandler and InvokeCommand use the same TResult.");
        }
    }
}
