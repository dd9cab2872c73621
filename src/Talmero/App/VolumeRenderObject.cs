/*
 * Holds the state of a volume render (the volume, render mode, visible value window and lighting
 * flag) and pushes each change to listeners through public callbacks. Every setter ignores calls
 * that would not change anything and skips its callback when withCB is false. The visible window
 * starts at 0 to 1 and lighting starts on.
 */
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

namespace Talmero.App
{
    public class VolumeRenderObject : RenderObject
    {
        public const string MaterialName = "VolumeRaymarch";

        IVolume _volume;

        VolumeRenderMode _renderMode;
        double _visibleMin = 0;
        double _visibleMax = 1;
        bool _lightingEnabled = true;

        public System.Action<VolumeActionType> action;
        public System.Action<VolumeRenderMode> renderModeCb;
        public System.Action<double, double> visibleWindowCb;

        public System.Action<bool> lightingCb;

        public IVolume Volume => _volume;

        public VolumeRenderMode RenderMode => _renderMode;

        public double VisibleMin => _visibleMin;
        public double VisibleMax => _visibleMax;
        public bool LightingEnabled => _lightingEnabled;

        public VolumeRenderObject() : this("Default")
        {
        }

        public VolumeRenderObject(string name) : base(name)
        {
        }

        /// <summary>
        /// A non-null volume also sets LocalScale from its Scale; a null volume keeps the previous
        /// scale. Listeners get UpdateVolumeForced.
        /// </summary>
        public void SetVolume(IVolume volume, bool withCB = true)
        {
            if (volume == _volume)
                return;

            _volume = volume;
            if (volume != null)
                LocalScale = volume.Scale;
            if (withCB)
                EventDispatcher.InvokeAction(action, VolumeActionType.UpdateVolumeForced);
        }

        /// <summary>
        /// Tells listeners the current volume's content changed, using UpdateVolume rather than the
        /// forced action sent by SetVolume.
        /// </summary>
        public void VolumeUpdate()
        {
            EventDispatcher.InvokeAction(action, VolumeActionType.UpdateVolume);
        }

        public void SetRenderMode(VolumeRenderMode mode, bool withCB = true)
        {
            if (_renderMode == mode) return;
            _renderMode = mode;
            if (withCB)
                EventDispatcher.InvokeAction(renderModeCb, _renderMode);
        }

        public void SetLightingEnabled(bool enabled, bool withCB = true)
        {
            if (_lightingEnabled == enabled)
                return;
            _lightingEnabled = enabled;
            if (withCB)
                EventDispatcher.InvokeAction(lightingCb, _lightingEnabled);
        }

        /// <summary>
        /// The window counts as unchanged only when both ends equal the stored ones.
        /// </summary>
        public void SetVisibleWindow(double min, double max, bool withCB = true)
        {
            if (_visibleMin == min && _visibleMax == max) return;
            _visibleMin = min;
            _visibleMax = max;
            if (withCB)
                EventDispatcher.InvokeAction(visibleWindowCb, _visibleMin, _visibleMax);
        }

        /// <summary>
        /// Detaches all four callbacks so no further notifications are sent.
        /// </summary>
        public void ClearRenderObjectCB()
        {
            action = null;
            renderModeCb = null;
            visibleWindowCb = null;
            lightingCb = null;
        }

        /// <summary>
        /// Sends the Destory action before clearing the callbacks, since listeners could not hear
        /// it afterward.
        /// </summary>
        protected override void DisposeImpl()
        {
            EventDispatcher.InvokeAction(action, VolumeActionType.Destory);
            ClearRenderObjectCB();
        }
    }
}
