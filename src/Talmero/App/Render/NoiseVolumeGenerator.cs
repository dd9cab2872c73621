using Talmero.Core;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Makes the noise texture the ray-marcher offsets its ray starts by (_NoiseTex), which breaks
    /// up the banding of a fixed step.
    /// </summary>
    public class NoiseVolumeGenerator
    {
        /// <summary>
        /// One random byte per texel (R8), from a fixed seed, so every call gives the same noise.
        /// </summary>
        public static Texture2D Generate(int width, int height)
        {
            var texels = new byte[width * height];
            new System.Random(0).NextBytes(texels);
            var texture = new Texture2D(width, height, TextureFormat.R8, false);
            texture.LoadRawTextureData(texels);
            texture.Apply();
            return texture;
        }
    }
}
