/*
 * Shows or hides its own GameObject to match the toggle's on flag, inverted when _reverse is set;
 * all four interaction states do the same.
 */
using UnityEngine;

namespace Talmero.App
{
    [DisallowMultipleComponent]
    public class TalmeroToggleOnOff : TalmeroToggleViewChild
    {
        [SerializeField] private bool _reverse;

        /// <summary>
        /// With _reverse, an on toggle hides the object and an off one shows it.
        /// </summary>
        protected void OnOff()
        {
            if (_reverse)
            {
                gameObject.SetActive(!_isOn);
                return;
            }

            gameObject.SetActive(_isOn);
        }

        protected override void SetStateNormal()
        {
            OnOff();
        }

        protected override void SetStateHighlighted()
        {
            OnOff();
        }

        protected override void SetStatePressed()
        {
            OnOff();
        }

        protected override void SetStateDisabled()
        {
            OnOff();
        }
    }
}
