using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Maps normalised data values to colour and opacity through its points. The ray-marcher reads
    /// it as a lookup texture (_TFTex), one texel per value step from 0 to 1.
    /// </summary>
    public class TransferFunction
    {
        private const int TextureWidth = 256;

        private readonly List<TransferFunctionPoint> _points;
        private Texture2D _texture;

        public TransferFunction(IEnumerable<TransferFunctionPoint> points)
        {
            _points = points.OrderBy(p => p.value).ToList();
        }

        /// <summary>
        /// The lookup texture, generated on first use.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (_texture == null)
            {
                GenerateTexture();
            }
            return _texture;
        }

        /// <summary>
        /// Samples the points into the texture: linear between neighbouring points, held at the
        /// first and last point's colour beyond them; with no points every texel is clear.
        /// </summary>
        public void GenerateTexture()
        {
            if (_texture == null)
            {
                _texture = new Texture2D(TextureWidth, 1, TextureFormat.RGBA32, false);
                // Clamp keeps the ends of the value range from sampling the opposite end.
                _texture.wrapMode = TextureWrapMode.Clamp;
            }

            var texels = new byte[TextureWidth * 4];
            for (int i = 0; i < TextureWidth; i++)
            {
                Color32 c = Evaluate(i / (float)(TextureWidth - 1));
                texels[i * 4] = c.r;
                texels[i * 4 + 1] = c.g;
                texels[i * 4 + 2] = c.b;
                texels[i * 4 + 3] = c.a;
            }
            _texture.LoadRawTextureData(texels);
            _texture.Apply();
        }

        private Color Evaluate(float value)
        {
            if (_points.Count == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            if (value <= _points[0].value)
            {
                return _points[0].color;
            }
            for (int i = 1; i < _points.Count; i++)
            {
                TransferFunctionPoint a = _points[i - 1], b = _points[i];
                if (value <= b.value)
                {
                    float t = b.value > a.value ? (value - a.value) / (b.value - a.value) : 1f;
                    return new Color(
                        Mathf.Lerp(a.color.r, b.color.r, t), Mathf.Lerp(a.color.g, b.color.g, t),
                        Mathf.Lerp(a.color.b, b.color.b, t), Mathf.Lerp(a.color.a, b.color.a, t));
                }
            }
            return _points[_points.Count - 1].color;
        }

        public void DestroyTexture()
        {
            if (_texture != null)
            {
                Object.Destroy(_texture);
                _texture = null;
            }
        }
    }
}
