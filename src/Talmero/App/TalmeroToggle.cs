/*
 * Concrete toggle that draws nothing itself; its public setters forward to the base, so only child
 * views show the value.
 */
using UnityEngine;

namespace Talmero.App
{
    public sealed class TalmeroToggle : TalmeroToggleView
    {
        protected override void SyncImpl()
        {
        }

        public void SetIsOn(bool set)
        {
            SetOnOff(set);
        }

        public void SetInteratable(bool interactable)
        {
            SetInteractable(interactable);
        }

    }
}
