/*
 * Shows per-tooth movement views for one jaw at a time, plus a row of treatment plan setup items.
 * The upper/lower toggles choose the jaw, and BindAllItems binds each tooth id of that jaw to the
 * serialized tooth views by position. In the editor, OnValidate refills that list from the left
 * container and then the right container. The setup row is rebuilt from the plan list whenever its
 * headers change. It is shown only when more than one setup item exists.
 */
namespace Talmero.App.View
{
    using UnityEngine;

    using System.Collections.Generic;
    using System.Linq;

    using Talmero.Core;

    public class TeethMovementView : TalmeroView
    {
        [SerializeField]
        private TalmeroToggleButton _maxToggle;
        [SerializeField]
        private TalmeroToggleButton _manToggle;

        [SerializeField]
        private Transform _setupItemContainer;
        [SerializeField]
        private SetupItemView _setupItemSample;

        [SerializeField]
        private TalmeroDropdown _movementTypeDropdown;

        [SerializeField]
        private GameObject _leftContainer;
        [SerializeField]
        private GameObject _rightContainer;
        /// <summary>
        /// Left container views come first, then right container views. Position i receives the
        /// i-th tooth id of the current jaw order.
        /// </summary>
        [SerializeField]
        private List<ToothMovementView> _allItems;

        /// <summary>
        /// Starts on the upper jaw, matching the upper toggle being switched on in
        /// InitializeComponentImpl.
        /// </summary>
        private ModelType _currentTeethType = ModelType.Upper;
        private List<SetupItemView> _setupItems = new List<SetupItemView>();

        protected override void OnValidate()
        {
            base.OnValidate();
            FindSimTeethMovementLeftRightItems();
        }

        // 고정된 부모로 행 결정
        private void FindSimTeethMovementLeftRightItems()
        {
            // Runs only in the editor outside play mode, so the serialized list is not rebuilt at
            // runtime.
            if (Application.isPlaying)
            {
                return;
            }
            if (_leftContainer == null || _rightContainer == null)
            {
                return;
            }

            // With the default overload, GetComponentsInChildren collects only components on
            // active objects.
            _allItems.Clear();
            var left = _leftContainer.GetComponentsInChildren<ToothMovementView>();
            foreach (var l in left)
            {
                _allItems.Add(l);
            }

            var right = _rightContainer.GetComponentsInChildren<ToothMovementView>();
            foreach (var r in right)
            {
                _allItems.Add(r);
            }
        }

        private void UnbindAllItems()
        {
            foreach (var item in _allItems)
            {
                item.UnbindAll();
            }
        }

        private void BindAllItems()
        {
            // Unbinding first leaves the tooth views empty when a check below stops the binding.
            UnbindAllItems();

            ToothChartViewModel vm = GetViewModel<ToothChartViewModel>();
            if (vm == null)
            {
                return;
            }

            List<ToothId> idList = null;
            if (_currentTeethType == ModelType.Upper)
            {
                // The upper order is used as it is; the lower order is reversed. For example, with
                // 16 lower ids, the id at index 15 binds to the first view.
                idList = ToothId.permanentUpperToothIdOrderedList.ToList();
            }
            else if (_currentTeethType == ModelType.Lower)
            {
                idList = ToothId.permanentLowerToothIdOrderedList.ToList();
                idList.Reverse();
            }

            if (idList == null)
            {
                return;
            }
            // The id count and the view count must match; otherwise the error is logged and the
            // views stay unbound.
            if (idList.Count != _allItems.Count)
            {
                TalmeroDebug.LogError($"개수 일치하지 않음 tooth id count: {idList.Count}, all items count: {_allItems.Count}");
                return;
            }

            for (int i = 0; i < idList.Count; i++)
            {
                var id = idList[i];
                _allItems[i].Bind(vm.GetToothViewModel(id));
            }
        }

        private void OnToggleClick(TalmeroToggleButton toggle)
        {
            // Clicking the toggle that is already active sets both toggles again but does not
            // rebind, because the jaw is unchanged.
            ModelType prevTeethType = _currentTeethType;
            if (toggle == _maxToggle)
            {
                _currentTeethType = ModelType.Upper;
                _manToggle.IsOn = false;
                _maxToggle.IsOn = true;
            }
            else if (toggle == _manToggle)
            {
                _currentTeethType = ModelType.Lower;
                _manToggle.IsOn = true;
                _maxToggle.IsOn = false;
            }

            if (prevTeethType != _currentTeethType)
            {
                BindAllItems();
            }
        }

        private void RemoveAllSetup()
        {
            foreach (var setup in _setupItems)
            {
                Destroy(setup.gameObject);
            }

            _setupItems.Clear();
        }

        private void BindAllSetup()
        {
            RemoveAllSetup();

            var vm = GetViewModel<TreatmentPlanListViewModel>();
            if (vm == null)
            {
                return;
            }

            // Items are added in the order of PlanHeaders; a model with no matching item
            // gets no row, and only the first matching item is used.
            foreach (var setup in vm.PlanHeaders)
            {
                foreach(var item in vm.Plans)
                {
                    if(item.PlanHeader == setup)
                    {
                        AddSetupItem(item);
                        break;
                    }
                }
            }

            // The container is hidden when there are zero or one setup items.
            _setupItemContainer.gameObject.SetActive(_setupItems.Count > 1);
        }

        private void AddSetupItem(TreatmentPlanItemViewModel vm)
        {
            // Created under the container from the template; the template itself is never added to
            // the list.
            var view = Instantiate(_setupItemSample, _setupItemContainer);
            view.Bind(vm);
            _setupItems.Add(view);
        }

        private void OnSetupModelChanged(object self, CollectionChangedEventArgs<SimulationViewModel> e)
        {
            // Any header change rebuilds the whole setup row from scratch.
            BindAllSetup();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothChartViewModel vm)
            {
                _movementTypeDropdown.Bind(vm.ModeDropdown);

                BindAllItems();
                return true;
            }
            else if (viewModel is TreatmentPlanListViewModel vm2)
            {
                // The plan list binding only subscribes here; the setup rows are built in
                // InitializeViewImpl and on each header change.
                vm2.HeadersChanged -= OnSetupModelChanged;
                vm2.HeadersChanged += OnSetupModelChanged;

                return true;

            }
            return false;
        }

        protected override void InitializeComponentImpl()
        {
            _maxToggle.IsOn = true;

            // 이벤트 핸들러 초기화
            _maxToggle.onBtnClicked -= OnToggleClick;
            _maxToggle.onBtnClicked += OnToggleClick;

            _manToggle.onBtnClicked -= OnToggleClick;
            _manToggle.onBtnClicked += OnToggleClick;
        }

        protected override void InitializeViewImpl()
        {
            var vm = GetViewModel<ToothChartViewModel>();
            // Dereferenced without a null check, so a tooth chart model must be bound before this
            // runs.
            gameObject.SetActive(vm.Visible);

            BindAllItems();
            BindAllSetup();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Only tooth chart notifications are handled, and of those only Visible changes
            // anything.
            if (vm is not ToothChartViewModel t)
            {
                return;
            }

            if (name == nameof(t.Visible))
            {
                gameObject.SetActive(t.Visible);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothChartViewModel vm)
            {
                _movementTypeDropdown.Unbind(vm.ModeDropdown);

                UnbindAllItems();
            }

            if (viewModel is TreatmentPlanListViewModel vm2)
            {
                // Setup rows already created stay in place after the plan list is unbound.
                vm2.HeadersChanged -= OnSetupModelChanged;
            }
        }
    }
}
