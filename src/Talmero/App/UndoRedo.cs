/*
 * Keeps separate undo and redo histories per command ID, driven through CommandInvoker. An
 * UndoRedoCommand either carries an action to record (data plus undo, redo and optional dispose
 * callbacks) or asks the handler to undo, redo or clear. For each ID, UndoRedoHandler keeps an
 * undo list ordered oldest to newest and a redo stack, and moves entries between them as they are
 * undone and redone. Entries that leave the history for good have their dispose callback awaited.
 * The static helpers reach the handler through CommandInvoker, so it must be registered there
 * first.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.Core;

namespace Talmero.App
{
    public class UndoRedoCommand : ICommand
    {
        /// <summary>
        /// InsertAction records an entry; the other three are control requests made with the
        /// two-argument constructor.
        /// </summary>
        public enum Type
        {
            InsertAction,
            ClearStack,
            Undo,
            Redo,
        }

        /// <summary> 해당 ID 스택이 생성된 경우에만 데이터 반환, 그렇지 않으면 (0, 0) 반환 </summary>
        public static (int undo, int redo) GetStackCount(int commandID)
        {
            // Counts are read from the UndoRedoHandler registered for UndoRedoCommand in
            // CommandInvoker.
            var UndoRedoHandler = CommandInvoker.GetHandler<UndoRedoHandler, UndoRedoCommand>();
            return UndoRedoHandler.GetStackCount(commandID);
        }

        /// <summary> 스택 메모리 제한 설정. limit이 0 이하면 제한 해제. </summary>
        public static void SetStackLimit(int commandID, int limit)
        {
            var handler = CommandInvoker.GetHandler<UndoRedoHandler, UndoRedoCommand>();
            handler.SetStackLimit(commandID, limit);
        }

        /// <summary>
        /// True once at least one entry for this ID is on the undo list. An ID never handled
        /// reports (0, 0), so it gives false.
        /// </summary>
        public static bool CanUndo(int commandID)
        {
            var (undo, _) = GetStackCount(commandID);
            return undo > 0;
        }

        public static bool CanRedo(int commandID)
        {
            var (_, redo) = GetStackCount(commandID);
            return redo > 0;
        }


        /// <summary>
        /// Logging is on by default with an empty Log, so each invoke logs the type name
        /// UndoRedoCommand.
        /// </summary>
        public bool   Logging { get; set; } = true;
        public string Log     => "";

        public int  CommandID {get;set;}
        public Type CommandType {get;set;}
        
        /// <summary>
        /// Data and the callbacks are set only by the InsertAction constructor; control commands
        /// leave them null.
        /// </summary>
        IUndoRedoData Data {get;set;}
        // action type
        Func<IUndoRedoData, UniTask> UndoAction {get;set;}
        Func<IUndoRedoData, UniTask> RedoAction {get;set;}
        Func<IUndoRedoData, UniTask> DisposeAction {get;set;}
        
        /// <summary> 스택 메모리 상한용 가중치. 기본 1(개수 제한 시). 스냅샷 등은 더 크게 설정 가능. </summary>
        public int Weight { get; set; } = 1;

        /// <summary> Undo/Redo 스택에 들어가는 액션용 커맨드 생성 (명시적 함수 인자) </summary>
        public UndoRedoCommand(int commandID, IUndoRedoData data, Func<IUndoRedoData, UniTask> undoAction, Func<IUndoRedoData, UniTask> redoAction, Func<IUndoRedoData, UniTask> disposeAction=null)
        {
            CommandID = commandID;
            Data = data;
            UndoAction = undoAction;
            RedoAction = redoAction;
            DisposeAction = disposeAction;
            CommandType = Type.InsertAction;
        }

        /// <summary> 스택 전체 초기화(ClearStack), Undo, Redo용 커맨드 생성 </summary>
        public UndoRedoCommand(int commandID, Type type)
        {
            CommandID = commandID;
            // InsertAction needs data and callbacks, so this constructor refuses it.
            if (type == Type.InsertAction)
                throw new ArgumentException("Use the other constructor for InsertAction type");
            CommandType = type;
        }

        /// <summary>
        /// Passes the stored data to the undo callback. The handler calls this only for entries
        /// taken from the undo list.
        /// </summary>
        public async UniTask Undo()
        {
            await UndoAction(Data);
        }

        public async UniTask Redo()
        {
            await RedoAction(Data);
        }

        /// <summary>
        /// Without a dispose callback there is nothing to release, so this finishes at once.
        /// </summary>
        public async UniTask DisposeAsync()
        {
            if (DisposeAction != null)
            {
                await DisposeAction(Data);
            }
        }
    }

    public class UndoRedoHandler : ICommandHandler<UndoRedoCommand>
    {
        /// <summary> LinkedList for remove Head efficiently </summary>
        Dictionary<int, (LinkedList<UndoRedoCommand> Undo, Stack<UndoRedoCommand> Redo)> _commandDict = new();
        /// <summary> CommandID별 스택 메모리 상한 (개수 또는 가중치 합). 없으면 무제한 </summary>
        private readonly Dictionary<int, int> _stackLimits = new Dictionary<int, int>();

        public UndoRedoHandler() { }

        /// <summary>
        /// A limit of zero or less removes the entry, meaning no limit. The limit is checked only
        /// on insert, so lowering it does not trim an existing list until the next InsertAction.
        /// </summary>
        internal void SetStackLimit(int commandID, int limit)
        {
            if (limit <= 0)
                _stackLimits.Remove(commandID);
            else
                _stackLimits[commandID] = limit;
        }

        public async UniTask Handle(UndoRedoCommand command)
        {
            // -1 stands for every ID and is accepted only together with ClearStack.
            if (command.CommandID == -1)
            {
                if (command.CommandType == UndoRedoCommand.Type.ClearStack)
                {
                    await ClearAllStacksAsync();
                }
                else
                {
                    throw new Exception("[UndoRedoCommand::Handle] CommandID can not be -1 except ClearStack");
                }
            }
            else
            {
                // The pair of stacks for an ID is created on first use by any command type for
                // that ID, including Undo, Redo and ClearStack.
                if (!_commandDict.TryGetValue(command.CommandID, out var stack))
                {
                    stack = new ValueTuple<LinkedList<UndoRedoCommand>, Stack<UndoRedoCommand>>(
                        new LinkedList<UndoRedoCommand>(), new Stack<UndoRedoCommand>());
                    _commandDict.Add(command.CommandID, stack);
                }
                var undoStack = stack.Undo;
                var redoStack = stack.Redo;

                switch (command.CommandType)
                {
                    case UndoRedoCommand.Type.InsertAction:
                        await HandleInsertAction(command, undoStack, redoStack);
                        break;
                    
                    case UndoRedoCommand.Type.ClearStack:
                        await ClearStackAsync(undoStack, redoStack);
                        break;
                    case UndoRedoCommand.Type.Undo:
                        await HandleUndo(undoStack, redoStack);
                        break;
                    case UndoRedoCommand.Type.Redo:
                        await HandleRedo(undoStack, redoStack);
                        break;
                }
            }
        }

        /// <summary>
        /// A new action discards the redo history, disposing each entry, before the action is
        /// appended as the newest undo entry.
        /// </summary>
        async UniTask HandleInsertAction(UndoRedoCommand command, LinkedList<UndoRedoCommand> undoStack, Stack<UndoRedoCommand> redoStack)
        {
            // Clear RedoStack before push
            await ClearStackAsync(redoStack);

            undoStack.AddLast(command);

            // 스택 메모리 상한 적용 시 Head부터 정리
            if (_stackLimits.TryGetValue(command.CommandID, out int limit))
            {
                // Oldest entries are dropped first until the summed Weight fits the limit, always
                // keeping the newest one even if it alone exceeds the limit. Example: limit 5,
                // list weights 1, 1, 3 plus a new entry of weight 2 give 7. Dropping 1 leaves 6,
                // dropping the next 1 leaves 5, and the loop stops with two entries.
                int totalWeight = 0;
                foreach (var item in undoStack)
                    totalWeight += item.Weight;
                while (totalWeight > limit && undoStack.Count > 1)
                {
                    // Weight is subtracted before the entry is disposed and removed, so
                    // totalWeight tracks what remains in the list.
                    totalWeight -= undoStack.First.Value.Weight;
                    await undoStack.First.Value.DisposeAsync();
                    undoStack.RemoveFirst();
                }
            }
            TalmeroDebug.Log($"Action inserted: CommandID={command.CommandID}, Stack count={undoStack.Count}");
        }

        /// <summary>
        /// The newest entry is removed before its callback runs. On success it moves onto the redo
        /// stack; on failure it is put back at the end, so the history is unchanged and the error
        /// is only logged.
        /// </summary>
        async UniTask HandleUndo(LinkedList<UndoRedoCommand> undoStack, Stack<UndoRedoCommand> redoStack)
        {
            if (undoStack.Count == 0)
            {
                TalmeroDebug.LogWarning($"[UndoRedoHandler::HandleUndo] Undo stack is empty");
                return;
            }

            var undoCommand = undoStack.Last.Value;
            undoStack.RemoveLast();

            try
            {
                await undoCommand.Undo();
                TalmeroDebug.Log($"[UndoRedoHandler::HandleUndo] Undo executed: CommandID={undoCommand.CommandID}");
                redoStack.Push(undoCommand);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"[UndoRedoHandler::HandleUndo] Undo Error: {e}");
                undoStack.AddLast(undoCommand);
            }
        }

        /// <summary>
        /// Mirrors HandleUndo: the popped entry goes to the undo list on success, or back onto the
        /// redo stack on failure. No weight limit is applied on this path.
        /// </summary>
        async UniTask HandleRedo(LinkedList<UndoRedoCommand> undoStack, Stack<UndoRedoCommand> redoStack)
        {
            if (redoStack.Count == 0)
            {
                TalmeroDebug.LogWarning($"[UndoRedoHandler::HandleRedo] Redo stack is empty");
                return;
            }

            var redoCommand = redoStack.Pop();
            try
            {
                await redoCommand.Redo();
                TalmeroDebug.Log($"[UndoRedoHandler::HandleRedo] Redo executed: CommandID={redoCommand.CommandID}");
                undoStack.AddLast(redoCommand);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"[UndoRedoHandler::HandleRedo] UndoRedoHandler Redo Error: {e}");
                redoStack.Push(redoCommand);
            }
        }

        /// <summary>
        /// Enumerating a Stack goes from top to bottom, so the newest entries are disposed first.
        /// The stack is emptied only after all disposals finish.
        /// </summary>
        async UniTask ClearStackAsync(Stack<UndoRedoCommand> stack)
        {
            foreach (var command in stack)
                await command.DisposeAsync();
            stack.Clear();
        }

        /// <summary>
        /// The linked list is disposed from oldest to newest before it is emptied.
        /// </summary>
        async UniTask ClearStackAsync(LinkedList<UndoRedoCommand> stack)
        {
            foreach (var command in stack)
                await command.DisposeAsync();
            stack.Clear();
        }

        async UniTask ClearStackAsync(LinkedList<UndoRedoCommand> undoStack, Stack<UndoRedoCommand> redoStack)
        {
            await ClearStackAsync(undoStack);
            await ClearStackAsync(redoStack);
            TalmeroDebug.Log("[UndoRedoHandler::ClearStackAsync] Stacks cleared");
        }

        /// <summary>
        /// Disposes and empties every ID's lists but keeps the IDs in the table, and leaves the
        /// stack limits untouched.
        /// </summary>
        async UniTask ClearAllStacksAsync()
        {
            foreach (var stack in _commandDict.Values)
            {
                foreach (var command in stack.Undo)
                    await command.DisposeAsync();
                stack.Undo.Clear();

                foreach (var command in stack.Redo)
                    await command.DisposeAsync();
                stack.Redo.Clear();
            }
        }

        /// <summary> 해당 ID 스택이 생성된 경우에만 데이터 반환, 그렇지 않으면 (0, 0) 반환 </summary>
        internal (int undo, int redo) GetStackCount(int commandID)
        {
            // IDs never handled report (0, 0), the same as IDs whose lists are empty.
            if (_commandDict.TryGetValue(commandID, out var stack))
            {
                return (stack.Undo.Count, stack.Redo.Count);
            }
            return (0, 0);
        }
    }
}
