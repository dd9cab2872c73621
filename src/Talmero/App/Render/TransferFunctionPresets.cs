using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Named sets of transfer-function points; Create gives a new function, with its own texture,
    /// each time.
    /// </summary>
    public class TransferFunctionPresets
    {
        /// <summary>
        /// For CT data: air and soft tissue clear, then rising through bone to opaque white.
        /// </summary>
        public static readonly TransferFunctionPresets Default = new TransferFunctionPresets(
            new TransferFunctionPoint(0f, new Color(0f, 0f, 0f, 0f)),
            new TransferFunctionPoint(0.3f, new Color(0.6f, 0.3f, 0.2f, 0f)),
            new TransferFunctionPoint(0.5f, new Color(0.9f, 0.8f, 0.7f, 0.4f)),
            new TransferFunctionPoint(1f, new Color(1f, 1f, 1f, 1f)));

        private readonly TransferFunctionPoint[] _points;

        private TransferFunctionPresets(params TransferFunctionPoint[] points)
        {
            _points = points;
        }

        public TransferFunction Create()
        {
            return new TransferFunction(_points);
        }
    }
}
