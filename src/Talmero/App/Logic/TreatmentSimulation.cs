/*
 * Plays a list of treatment steps in order, passing each one to a caller-supplied action along
 * with the view manager and simulation view model. Start launches a per-frame async loop that
 * turns stopwatch time, scaled by SpeedMultiplier, into one step per half second, and the play
 * button shows on while the loop runs. However the loop ends, it disposes the instance, so each
 * instance plays only once.
 */
using Cysharp.Threading.Tasks;
using Talmero.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Talmero.App.Logic
{
    public sealed class TreatmentSimulation : IDisposable
    {
        private readonly SimulationViewModel simulationVm;
        private readonly TreatmentViewManager viewManager;
        private CancellationTokenSource tokenSource;
        private UniTask simulationTask;
        private bool isDisposed;
        private bool isRunning;
        private Action<TreatmentViewManager, TreatmentStepInfo, SimulationViewModel> action;
        public bool IsDisposed => isDisposed;
        public bool IsRunning => isRunning;
        /// <summary>
        /// Values below 0.1 are raised to 0.1, so playback cannot stall or run in reverse.
        /// </summary>
        public float SpeedMultiplier
        {
            get => simulationSpeed;
            set => simulationSpeed = Math.Max(0.1f, value);
        }
        private float simulationSpeed = 1.0f;
        private List<TreatmentStepInfo> simulationList = new List<TreatmentStepInfo>();

        public TreatmentSimulation(SimulationViewModel vm, TreatmentViewManager viewManager, List<TreatmentStepInfo> simulationList, Action<TreatmentViewManager, TreatmentStepInfo, SimulationViewModel> select)
        {
            simulationVm = vm ?? throw new ArgumentNullException(nameof(vm));
            this.viewManager = viewManager;
            action = select ?? throw new ArgumentNullException(nameof(select));
            this.simulationList = simulationList ?? throw new ArgumentNullException(nameof(simulationList));
        }
        private async UniTask InternalSimulate(CancellationToken cancellationToken)
        {
            isRunning = true;
            var stopwatch = Stopwatch.StartNew();
            var lastElapsedTicks = stopwatch.ElapsedTicks;
            // Seeded with one full interval so the first frame with a positive time delta plays
            // step 0 at once instead of waiting half a second.
            var accumulatedTime = 0.5;
            simulationVm.PlayButton.IsOn = true;
            var currStepPosition = 0;
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    await UniTask.Yield(cancellationToken);

                    var currentTicks = stopwatch.ElapsedTicks;
                    var deltaTicks = currentTicks - lastElapsedTicks;
                    lastElapsedTicks = currentTicks;

                    if (deltaTicks <= 0) continue;

                    var elapsedTime = (double)deltaTicks / Stopwatch.Frequency * simulationSpeed;
                    if (elapsedTime <= 0) continue;

                    accumulatedTime += elapsedTime;

                    // A long frame can play several steps at once: at speed 1, a 1.2 s gap added
                    // to a 0.1 s remainder gives 1.3, so two steps run and 0.3 carries over.
                    while (accumulatedTime >= 0.5 && currStepPosition < simulationList.Count)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        action(viewManager, simulationList[currStepPosition], simulationVm);

                        accumulatedTime -= 0.5;

                        currStepPosition++;
                    }

                    // An empty list also ends here, on the first frame with a positive delta.
                    if (currStepPosition >= simulationList.Count)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"Simulation Thread Error: {ex}");
            }
            finally
            {
                stopwatch.Stop();
                isRunning = false;
                simulationVm.PlayButton.IsOn = false;
                // Disposing here makes the instance single-use; if Dispose was already called from
                // outside, this call returns early.
                Dispose();
            }
        }
        public void Start()
        {
            ThrowIfDisposed();
            if (isRunning)
            {
                return;
            }
            // Releases a token source left from a previous run before a new one replaces it.
            StopAsyncCore();
            tokenSource = new CancellationTokenSource();
            // InternalSimulate runs synchronously up to its first await, so IsRunning and the play
            // button are already set when Start returns.
            simulationTask = InternalSimulate(tokenSource.Token);
        }
        public void Stop()
        {
            if (isDisposed)
            {
                return;
            }
            // Only requests cancellation; the loop stops at its next yield and disposes the
            // instance itself.
            tokenSource?.Cancel();
        }
        public async UniTask WaitForStop()
        {
            if (isDisposed)
            {
                return;
            }

            else if (isRunning)
            {
                // Cancels and then awaits the loop, so on return the play button is off and the
                // instance is disposed; when nothing is running it returns at once.
                tokenSource?.Cancel();
                try
                {
                    await simulationTask;
                }
                catch (OperationCanceledException)
                { }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"Simulation Stop Error: {ex}");
                }
            }
        }
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            // Cancels before disposing the token source, so a running loop still sees the request.
            tokenSource?.Cancel();
            StopAsyncCore();
        }
        private void StopAsyncCore()
        {
            tokenSource?.Dispose();
            tokenSource = null;
        }
        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Simulation");
            }
        }
    }
}
