/*
 * Toggle whose own GameObject is active only while it is on; SyncImpl runs after the children have
 * the new value, then deactivates this object when it is off.
 */
using UnityEngine;
namespace Talmero.App
{
    public class TalmeroToggleUI : TalmeroToggleView
    {
        protected override void SyncImpl()
        {
            gameObject.SetActive(IsOn);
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
