using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// A control point of a transfer function: the colour and opacity (alpha) at a data value,
    /// normalised 0..1 as in the volume's data texture.
    /// </summary>
    public struct TransferFunctionPoint
    {
        public float value;
        public Color color;

        public TransferFunctionPoint(float value, Color color)
        {
            this.value = value;
            this.color = color;
        }
    }
}
