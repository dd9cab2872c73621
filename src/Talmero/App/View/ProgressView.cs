/*
 * Shows a ProgressOverlay view model as a progress bar or as one of four spinner styles.
 * Property-change notifications are routed by name to refresh the slider value, visibility, style
 * or spinner speed, and InitializeViewImpl applies all four once. Each spinner is a UniTask loop
 * whose CancellationTokenSource is linked to the object's destroy token. Hiding the view, starting
 * a new style or switching to the bar cancels and disposes the previous source, so at most one
 * loop runs at a time. The tooth-image spinner cycles through sprites that a theme can replace
 * index by index.
 */
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App.View
{
    public class ProgressView : TalmeroView
    {
        #region SerializeField

        [SerializeField] private ProgressStyle _progressStyle;
        [SerializeField] private TalmeroSlider _slider;
        [SerializeField] private GameObject _progressBar;
        [SerializeField] private GameObject _spinnerContainer;
        [SerializeField] private GameObject _spinnerBase;
        [SerializeField] private GameObject _spinnerAiRotate;
        [SerializeField] private GameObject _spinnerToothImageChange;
        [SerializeField] private GameObject _spinnerCircleRotate;
        /// <summary>
        /// Degrees per second for the rotating spinners. The tooth spinner converts it to frames,
        /// with 360 giving 8 frames a second.
        /// </summary>
        [SerializeField] private float _spinnerSpeed = 360f;
        /// <summary>
        /// Kept index for index with _spinnerToothAiStyleTokens; ApplyThemeImpl pads it with nulls
        /// so it can reach a token's index.
        /// </summary>
        [SerializeField] private List<Sprite> _spinnerToothAiStyleImages = new List<Sprite>();
        [SerializeField] private List<ProgressSpinnerToken> _spinnerToothAiStyleTokens = new List<ProgressSpinnerToken>();

        #endregion

        /// <summary>
        /// Created in RefreshSpinner and cancelled and disposed in CancelSpinner; null while no
        /// spinner runs.
        /// </summary>
        private CancellationTokenSource _spinnerCts;

        private ThemeTokenSlot[] _themeTokenSlots;

        public override IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots
        {
            get
            {
                // The array is rebuilt only when the token count changes, so repeated reads return
                // the same array. With 3 tokens the slots run from ("0", "0Group", "0Key") to
                // ("2", "2Group", "2Key").
                int count = _spinnerToothAiStyleTokens != null ? _spinnerToothAiStyleTokens.Count : 0;
                if (_themeTokenSlots == null || _themeTokenSlots.Length != count)
                {
                    _themeTokenSlots = new ThemeTokenSlot[count];
                    for (int i = 0; i < count; i++)
                    {
                        _themeTokenSlots[i] = new ThemeTokenSlot(i.ToString(), String.Format("{0}Group", i), String.Format("{0}Key", i));
                    }
                }

                return _themeTokenSlots;
            }
        }

        protected override bool HasTheme
        {
            get
            {
                if (_spinnerToothAiStyleTokens == null) return false;

                // True as soon as one token is valid; an empty list gives false.
                foreach (var token in _spinnerToothAiStyleTokens)
                {
                    if (!token.IsValid) continue;

                    return true;
                }

                return false;
            }
        }

        protected override void ApplyThemeImpl(TalmeroTheme theme)
        {
            for (int i = 0; i < _spinnerToothAiStyleTokens.Count; i++)
            {
                var token = _spinnerToothAiStyleTokens[i];

                // An invalid token, or a theme entry with no sprite, keeps the sprite already at
                // that index.
                if (!token.IsValid) continue;  

                var data = ThemeHelper.GetThemeData<TalmeroImageSpriteThemeData>(theme, token.spriteGroup, token.spriteKey);
                if (data == null || data.sprite == null) continue;

                // Makes index i exist first. With 2 images and a valid token at index 4, three
                // nulls are added, leaving indexes 2 and 3 empty in the animation.
                while (_spinnerToothAiStyleImages.Count <= i)
                    _spinnerToothAiStyleImages.Add(null);  // ← List는 null 허용

                _spinnerToothAiStyleImages[i] = data.sprite;
            }
        }

        protected override void InitializeComponentImpl()
        {
            // Falls back to the first TalmeroSlider among the children when none is assigned.
            if (_slider == null)
            {
                _slider = GetComponentInChildren<TalmeroSlider>();
            }

            if (_slider == null)
            {
                Debug.LogError("ProgressView requires a TalmeroSlider component.");
            }
        }

        private void RefreshProgress(float progress)
        {
            if (_slider == null) return;
            // Skips changes smaller than 0.0001. SetValueWithoutNotify then moves the slider
            // without raising its change event.
            if (Mathf.Abs(_slider.UnitySlider.value - progress) < 0.0001f) return;

            _slider.UnitySlider.SetValueWithoutNotify(progress);
        }

        /// <summary>
        /// Hiding stops the spinner loop. Showing restarts it for the view model's current style.
        /// ProgressBar has no spinner, so RefreshSpinner cancels instead.
        /// </summary>
        private void RefreshVisibility(bool visible)
        {
            var vm = GetViewModel<ProgressOverlay>();
            // Does nothing, not even hide, while no ProgressOverlay is bound.
            if (vm == null) return;

            gameObject.SetActive(visible);
            if (!visible)
            {
                CancelSpinner();
                return;
            }

            RefreshSpinner(vm.Style);
        }

        private void RefreshProgressStyle(ProgressStyle style)
        {
            // Every part is hidden first so only the chosen style's objects stay on. A style not
            // listed below leaves all parts hidden.
            _progressBar.SetActive(false);
            _spinnerContainer.SetActive(false);
            _spinnerBase.SetActive(false);
            _spinnerAiRotate.SetActive(false);
            _spinnerToothImageChange.SetActive(false);
            _spinnerCircleRotate.SetActive(false);
            switch (style)
            {
                case ProgressStyle.ProgressBar:
                    _progressBar.SetActive(true);
                    CancelSpinner();
                    break;
                case ProgressStyle.Spinner1:
                    _spinnerBase.SetActive(true);
                    _spinnerContainer.SetActive(true);
                    RefreshSpinner(style);
                    break;
                case ProgressStyle.Spinner2:
                    _spinnerAiRotate.SetActive(true);
                    _spinnerContainer.SetActive(true);
                    RefreshSpinner(style);
                    break;
                case ProgressStyle.Spinner3:
                    _spinnerToothImageChange.SetActive(true);
                    _spinnerContainer.SetActive(true);
                    RefreshSpinner(style);
                    break;
                case ProgressStyle.Spinner4:
                    _spinnerCircleRotate.SetActive(true);
                    _spinnerContainer.SetActive(true);
                    RefreshSpinner(style);
                    break;
            }
        }

        private void RefreshSpinner(ProgressStyle style)
        {
            // Cancels any earlier loop before starting a new one. Linking to the destroy token
            // also ends the loop if the object is destroyed without CancelSpinner running.
            CancelSpinner();
            _spinnerCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            var ct = _spinnerCts.Token;

            switch (style)
            {
                case ProgressStyle.Spinner1:
                    var baseTarget = _spinnerBase.GetComponent<RectTransform>();
                    RotateSpinner(baseTarget, true, ct).Forget();
                    break;
                case ProgressStyle.Spinner2:
                    // Rotates the first child rather than the object itself, so the AI spinner
                    // object must have at least one child.
                    var aiTarget = _spinnerAiRotate.transform.GetChild(0).GetComponent<RectTransform>();
                    RotateSpinner(aiTarget, false, ct).Forget();
                    break;
                case ProgressStyle.Spinner3:
                    var toothTarget = _spinnerToothImageChange.GetComponent<Image>();
                    AnimateToothImages(toothTarget, _spinnerToothAiStyleImages, ct).Forget();
                    break;
                case ProgressStyle.Spinner4:
                    var circleTarget = _spinnerCircleRotate.GetComponent<RectTransform>();
                    RotateSpinner(circleTarget, true, ct).Forget();
                    break;
                default:
                    // Cancels the source created above, so a non-spinner style leaves no loop
                    // running.
                    CancelSpinner();
                    break;
            }
        }

        private void CancelSpinner()
        {
            if (_spinnerCts == null) return;

            _spinnerCts.Cancel();
            _spinnerCts.Dispose();
            _spinnerCts = null;
        }

        private async UniTaskVoid RotateSpinner(RectTransform target, bool regular, CancellationToken ct)
        {
            if (target == null) return;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // The negative sign turns the target clockwise on screen. At 360 and 60 fps
                    // each frame turns about 6 degrees.
                    var delta = _spinnerSpeed * -Time.deltaTime;
                    if (!regular)
                    {
                        // The irregular style scales each step by the absolute sine of real time,
                        // so the speed swells and drops to zero about every 3.14 seconds.
                        delta = delta * Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup));
                    }
                    target.Rotate(0f, 0f, delta);

                    // Cancelling through ct throws OperationCanceledException here; the catch
                    // below ends the loop quietly.
                    await UniTask.Yield(PlayerLoopTiming.Update, ct);
                }
            }
            catch (OperationCanceledException) { }
        }

        private async UniTaskVoid AnimateToothImages(Image img, List<Sprite> sprites, CancellationToken ct)
        {
            if (img == null || sprites == null || sprites.Count == 0) return;
            // The frame rate scales with speed: 360 gives 8 fps, an interval of 0.125 s. Below 45
            // degrees per second it is held at 1 fps. The interval is computed once, so later
            // speed changes only apply when the loop restarts.
            var spinnerSpeedFps = _spinnerSpeed / 360 * 8;
            var interval = TimeSpan.FromSeconds(1f / Mathf.Max(1, spinnerSpeedFps));
            var i = 0;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    img.sprite = sprites[i];
                    // Wraps back to 0 after the last sprite, e.g. 0, 1, 2, 0 for three sprites.
                    i = (i + 1) % sprites.Count;
                    // Waits in scaled game time, because ignoreTimeScale is false.
                    await UniTask.Delay(interval, ignoreTimeScale: false, cancellationToken: ct);
                }
            }
            catch (OperationCanceledException) { }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            var progressVm = vm as ProgressOverlay;
            if (progressVm == null) return;

            // Names are compared with string-table entries and with nameof(Visible); any other
            // name is ignored.
            if (name == StringTables.StringTable.GetString398())
            {
                RefreshProgress(progressVm.Progress);
            }
            else if (name == nameof(ProgressOverlay.Visible))
            {
                RefreshVisibility(progressVm.Visible);
            }
            else if (name == StringTables.StringTable.GetString390())
            {
                RefreshProgressStyle(progressVm.Style);
            }
            else if (name == StringTables.StringTable.GetString395())
            {
                // The rotating loops read this field every frame, but a running tooth loop keeps
                // the interval it started with.
                _spinnerSpeed = progressVm.IndicatorSize;
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // Only checks the type. Nothing is subscribed here, which is why UnbindImpl has
            // nothing to release.
            if (viewModel is not ProgressOverlay) return false;

            return true;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Nothing to unbind for this view.
        }

        protected override void InitializeViewImpl()
        {
            // Assumes a ProgressOverlay is bound; with none, the property reads below would throw.
            var progressVm = GetViewModel<ProgressOverlay>();
            RefreshVisibility(progressVm.Visible);
            RefreshProgress(progressVm.Progress);
            RefreshProgressStyle(progressVm.Style);
            // Set after the style starts. Rotating loops pick up the new speed on their next
            // frame, but a tooth loop started above keeps its earlier interval.
            _spinnerSpeed = progressVm.IndicatorSize;
        }
    }
}
