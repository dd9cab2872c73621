/*
 * Theme asset for a text input, laid out like the button theme but with a fifth selected state and
 * no separate sprite pair. By default the transition is color, with multiplier 1 and a 0.1 fade.
 */
using System;
using UnityEngine;


namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/TextInput")]
    public class TalmeroTextInputThemeData : TalmeroThemeDatabase
    {
        public TalmeroButtonStateToken normal;
        public TalmeroButtonStateToken highlighted;
        public TalmeroButtonStateToken pressed;
        public TalmeroButtonStateToken selected;
        public TalmeroButtonStateToken disabled;

        public TalmeroTransition transition = TalmeroTransition.Color;
        public float colorMultiplier = 1;
        public float fadeDuration = 0.1f;
    }
}
