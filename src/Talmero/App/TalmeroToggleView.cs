/*
 * Holds a toggle's on/off value and interactable flag and redraws through Sync. Sync copies both
 * from a bound TalmeroToggleVM when one is present, pushes the state to children and then calls
 * the subclass's SyncImpl. The setters write the fields and call Sync, so while a view model is
 * bound its values override whatever was passed in.
 */
using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// 체크 박스과 같은 기능을 하는 클래스의 기본 뼈대입니다.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class TalmeroToggleView : TalmeroSelectableView
    {
        [SerializeField] protected bool _isOn = false;
        protected TalmeroToggleVM _toggleVM = null;
        /// <summary>
        /// The setter does nothing while a view model is bound; change the view model instead.
        /// </summary>
        public bool IsOn
        {
            get => _isOn;
            set
            {
                if (_toggleVM == null)
                    SetOnOff(value);
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            Sync();
        }

        /// <summary>
        /// Replaces the base version without calling it, and sends each child both the selection
        /// state and, where it applies, the on/off value.
        /// </summary>
        protected override void SetChilds()
        {
            foreach (var itor in _childs)
            {
                if (itor == null)
                    continue;

                itor.SetStatus(CurrentSelectionState);

                // Only children of type TalmeroToggleViewChild also receive the on/off value.
                var itor2 = itor as TalmeroToggleViewChild;

                if (itor2 != null)
                    itor2.Set(_isOn);
            }
        }

        protected void SetOnOff(bool set)
        {
            Sync(set, _interactable);
        }

        protected void SetInteractable(bool interactable)
        {
            Sync(_isOn, interactable);
        }

        private void Sync(bool ison, bool interatable)
        {
            _isOn = ison;
            _interactable = interatable;

            Sync();
        }

        protected void Sync()
        {
            if (_toggleVM != null)
            {
                // Example: with a bound view model whose IsOn is false, SetOnOff(true) first sets
                // _isOn to true, then this line resets it to false before the children are drawn.
                _isOn = _toggleVM.IsOn;
                _interactable = _toggleVM.Interactable;
            }

            SetChilds();
            SyncImpl();
        }

        protected abstract void SyncImpl(); // 상속받은 클래스에서 SetValue 후 View 갱신

        protected override bool BindImplChild(IViewModel viewModel)
        {
            TalmeroToggleVM talmeroToggleVM = viewModel as TalmeroToggleVM;

            if (talmeroToggleVM != null)
            {
                _toggleVM = talmeroToggleVM;
                // Only IsOn is copied when binding; Interactable is taken from the view model at
                // the next Sync.
                _isOn = _toggleVM.IsOn;

                return true;
            }

            return false;
        }
        protected override void InitializeComponentImpl()
        {
            Sync();
        }
        protected override void InitializeViewImpl()
        {
            Sync();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications from other view models are ignored.
            if (vm == _toggleVM)
            {
                switch (name)
                {
                    case "IsOn":
                        SetOnOff(_toggleVM.IsOn);
                        break;

                    case "Interactable":
                        SetInteractable(_toggleVM.Interactable);
                        break;

                }
            }
        }

        protected override void UnbindImplChild(IViewModel viewModel)
        {
            if (viewModel == _toggleVM)
                _toggleVM = null;
        }
    }
}
