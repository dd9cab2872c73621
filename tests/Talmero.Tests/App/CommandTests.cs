/*
 * Registers the action and undo/redo handlers with the static CommandInvoker, then runs an edit as
 * an ActionCommand. It records an undo/redo pair under one stack id and drives Undo and Redo
 * through the same bus, checking the counter and the stack sizes after each step. The handlers are
 * registered before the first InvokeCommand, and the shared id ties the three UndoRedoCommands to
 * one pair of stacks.
 */
using System.Threading.Tasks;
using NUnit.Framework;
using Talmero.App;

namespace Talmero.Tests.App
{
    /// <summary>
    /// The command bus and the undo/redo stacks of part 008.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// The payload handed to the recorded callbacks, which cast it back to Counter, so their
        /// writes to Value are what the assertions read.
        /// </summary>
        private class Counter : IUndoRedoData
        {
            public int Value;
        }

        [Test]
        public async Task CommandIsInvokedUndoneAndRedone()
        {
            CommandInvoker.RegisterHandler(new ActionHandler());
            CommandInvoker.RegisterHandler(new UndoRedoHandler());
            const int id = 4711;
            var counter = new Counter();

            // An edit runs as a command and records how to undo and redo it.
            await CommandInvoker.InvokeCommand(new ActionCommand(() => counter.Value = 5));
            // The undo callback resets the counter to 0 and the redo callback restores 5, the
            // value the ActionCommand set, so undo then redo returns it to where the edit left it.
            await CommandInvoker.InvokeCommand(new UndoRedoCommand(id, counter,
                data => { ((Counter)data).Value = 0; return default; },
                data => { ((Counter)data).Value = 5; return default; }));
            Assert.That(UndoRedoCommand.CanUndo(id), Is.True);

            await CommandInvoker.InvokeCommand(new UndoRedoCommand(id, UndoRedoCommand.Type.Undo));
            Assert.That(counter.Value, Is.EqualTo(0));
            // (0, 1) reads as undo count then redo count: the one recorded entry has moved from
            // the undo stack to the redo stack.
            Assert.That(UndoRedoCommand.GetStackCount(id), Is.EqualTo((0, 1)));

            await CommandInvoker.InvokeCommand(new UndoRedoCommand(id, UndoRedoCommand.Type.Redo));
            Assert.That(counter.Value, Is.EqualTo(5));
            // After the redo the entry is no longer waiting on the redo stack, so nothing is left
            // to redo.
            Assert.That(UndoRedoCommand.CanRedo(id), Is.False);
        }
    }
}
