/*
 * Animates a RectTransform between an off pose and an on pose, each a position plus a size, by
 * moving a ratio toward 0 or 1 according to the inherited _isOn flag. Every state hook calls
 * Animate, so any state change re-targets the same animation. In play mode the ratio moves over
 * _duration seconds on the Update loop, under a cancellation source linked to the application
 * lifetime. Outside play mode it jumps straight to the target.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroSwitchOnOff : TalmeroToggleViewChild
    {
        [SerializeField] private RectTransform _target;

        [SerializeField] private Vector2 _onPos;
        [SerializeField] private Vector2 _onSize;
        [SerializeField] private Vector2 _offPos;
        [SerializeField] private Vector2 _offSize;

        /// <summary>
        /// Current position between the poses, 0 for off and 1 for on. It is kept between
        /// animations, so an interrupted move resumes from where it stopped.
        /// </summary>
        [SerializeField] private float _ratio = 1f;
        [SerializeField] private float _duration = 0.2f;

        private System.Threading.CancellationTokenSource _cts;

        protected override void OnValidate()
        {
            // Runs on the first validation only. Both poses start as the target's current pose, so
            // the switch does not move until SetOnFromTarget and SetOffFromTarget record different
            // ones.
            if (_target == null)
            {
                _target = GetComponent<RectTransform>();
                if (_target == null)
                    return;

                Vector2 pos = _target.anchoredPosition;
                Vector2 size = _target.sizeDelta;

                _onPos = pos;
                _offPos = pos;
                _onSize = size;
                _offSize = size;
            }

            base.OnValidate();
        }

        public void SetOnFromTarget()
        {
            if (_target == null)
                return;

            _onPos = _target.anchoredPosition;
            _onSize = _target.sizeDelta;
        }

        public void SetOffFromTarget()
        {
            if (_target == null)
                return;

            _offPos = _target.anchoredPosition;
            _offSize = _target.sizeDelta;
        }

        private void Apply(float ratio)
        {
            if (_target == null)
                return;
            
            // Vector2.Lerp clamps the ratio to 0..1, so 0 yields the off pose exactly and 1 the on
            // pose.
            _target.anchoredPosition = Vector2.Lerp(_offPos, _onPos, ratio);
            _target.sizeDelta = Vector2.Lerp(_offSize, _onSize, ratio);
        }

        private async UniTask AnimateTo(float targetRatio)
        {
            if (Application.isPlaying)
            {
                // Each call cancels the running animation before starting its own, so only the
                // latest target is pursued.
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = System.Threading.CancellationTokenSource
                    .CreateLinkedTokenSource(TalmeroApplication.LifetimeToken);

                if (_duration <= 0f)
                {
                    _ratio = targetRatio;
                    Apply(_ratio);
                    return;
                }

                float time = 0f;
                // The move always takes the full _duration, even from midway. For example, going
                // from 0.5 toward 1 with a duration of 0.2, each frame adds Time.deltaTime and t =
                // time / 0.2 spreads the remaining half over all 0.2 seconds.
                float startRatio = _ratio;
                System.Threading.CancellationToken token = _cts.Token;

                while (time < _duration && !token.IsCancellationRequested)
                {
                    time += Time.deltaTime;
                    float t = Mathf.Clamp01(time / _duration);
                    
                    _ratio = Mathf.Lerp(startRatio, targetRatio, t);
                    Apply(_ratio);

                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }
            }

            // Outside play mode this is the only step. In play mode it sets the exact target once
            // the loop ends.
            _ratio = targetRatio;
            Apply(_ratio);
        }

        private void OnDisable()
        {
            // Disabling stops any running animation and drops the source, and the next animation
            // creates a new one.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

        protected override void SetStateNormal()
        {
            Animate();
        }

        protected override void SetStateHighlighted()
        {
            Animate();
        }

        protected override void SetStatePressed()
        {
            Animate();
        }

        protected override void SetStateDisabled()
        {
            Animate();
        }

        protected void Animate()
        {
            if(_isOn)
                AnimateTo(1f).Forget();
            else
                AnimateTo(0f).Forget();
        }
    }
}
