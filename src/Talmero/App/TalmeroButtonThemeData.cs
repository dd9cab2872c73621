/*
 * Theme asset for a button, created from the editor's asset menu. It holds one state token per
 * interaction state, the transition kind with its color multiplier and fade time, and a separate
 * sprite group and key.
 */
using System;
using UnityEngine;


namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/Button")]
    public class TalmeroButtonThemeData : TalmeroThemeDatabase
    {
        public TalmeroButtonStateToken normal;
        public TalmeroButtonStateToken highlighted;
        public TalmeroButtonStateToken pressed;
        public TalmeroButtonStateToken disabled;

        public TalmeroTransition transition = TalmeroTransition.Color;
        public float colorMultiplier = 1;
        public float fadeDuration = 0.1f;

        public string spriteGroup = "";
        public string spriteKey = "";
    }
}
