/*
 * Provides a do-nothing canvas identified as CanvasName.Empty: its initialize, start and stop
 * hooks each return an already-completed task without doing any work, and start and stop both
 * report the result 0.
 */
using Cysharp.Threading.Tasks;
using Talmero.App.View;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    public class EmptyCanvas : MainCanvas<CanvasName>
    {
        public override CanvasName CanvasName => CanvasName.Empty;

        protected override UniTask CanvasInitializeImpl()
        {
            return UniTask.CompletedTask;
        }

        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }
}
