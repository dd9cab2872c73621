/*
 * Theme asset for a toggle button, with four state tokens for the on position and four for the off
 * position, shown under separate inspector headers. It also holds a transition setting and a
 * sprite group and key for each position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/ToggleButton")]

    public class TalmeroToggleButtonThemeData : TalmeroThemeDatabase
    {
        [Header("On")]
        public TalmeroButtonStateToken onNormal;
        public TalmeroButtonStateToken onHighlighted;
        public TalmeroButtonStateToken onPressed;
        public TalmeroButtonStateToken onDisabled;

        [Header("Off")]
        public TalmeroButtonStateToken offNormal;
        public TalmeroButtonStateToken offHighlighted;
        public TalmeroButtonStateToken offPressed;
        public TalmeroButtonStateToken offDisabled;

        /// <summary>
        /// A single transition kind, multiplier and fade time cover both the on and the off states.
        /// </summary>
        public TalmeroTransition transition = TalmeroTransition.Color;
        public float colorMultiplier = 1;
        public float fadeDuration = 0.1f;

        /// <summary>
        /// The on and off sprites are kept as separate group and key pairs outside the state
        /// tokens, and both default to empty strings.
        /// </summary>
        public string onSpriteGroup = "";
        public string onSpriteKey = "";
        public string offSpriteGroup = "";
        public string offSpriteKey = "";
    }
}
