/*
 * Lays out up to four treatment plan simulations across two grids of three SimulationView slots
 * each. After binding, the view listens to the plan list's HeadersChanged event and rebuilds the
 * layout on every add, remove, clear or reset; InitializeViewImpl does the first build. Each
 * rebuild unbinds all six slots, hides the ones the layout leaves out, then binds the PlanHeaders
 * entries in order to the chosen slots. In the editor, OnValidate fills empty slot fields by
 * finding named children of each grid.
 */
using System;
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;
using static Talmero.Core.StringTable;

namespace Talmero.App.View
{
    public class SimulationGroupView : TalmeroView
    {
        [SerializeField]
        private GameObject _viewGrid1;

        [SerializeField]
        private SimulationView _view1;

        [SerializeField]
        private SimulationView _view2;
        
        [SerializeField]
        private SimulationView _view3;
        
        [SerializeField]
        private GameObject _viewGrid2;

        [SerializeField]
        private SimulationView _view4;

        [SerializeField]
        private SimulationView _view5;

        [SerializeField]
        private SimulationView _view6;

        /// <summary>
        /// Set by BindImpl and cleared by UnbindImpl; RefreshViewGroup does nothing while it is
        /// null.
        /// </summary>
        private TreatmentPlanListViewModel _simulationGroupVM;

        public GameObject ViewGrid1 => _viewGrid1;

        public GameObject ViewGrid2 => _viewGrid2;

        public SimulationView View1 => _view1;

        public SimulationView View2 => _view2;

        public SimulationView View3 => _view3;

        public SimulationView View4 => _view4;

        public SimulationView View5 => _view5;

        public SimulationView View6 => _view6;

        #region Overrides of TalmeroView

        /// <summary>
        /// Fills only slot fields that are still empty, so a reference assigned by hand is never
        /// replaced. A child that is not found leaves the field null. Both grids are searched with
        /// the same three child names from the string table.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            if (_viewGrid1 != null)
            {
                if (_view1 == null)
                {
                    _view1 = _viewGrid1.transform.Find(StringCode.Common_PatientMax.GetString())?.GetComponent<SimulationView>();
                }

                if (_view2 == null)
                {
                    _view2 = _viewGrid1.transform.Find(StringCode.Common_PatientMan.GetString())?.GetComponent<SimulationView>();
                }

                if (_view3 == null)
                {
                    _view3 = _viewGrid1.transform.Find(StringCode.Treat_DetailCourse_StepAbbr.GetString())?.GetComponent<SimulationView>();
                }
            }

            if (_viewGrid2 != null)
            {
                if (_view4 == null)
                {
                    _view4 = _viewGrid2.transform.Find(StringCode.Common_PatientMax.GetString())?.GetComponent<SimulationView>();
                }

                if (_view5 == null)
                {
                    _view5 = _viewGrid2.transform.Find(StringCode.Common_PatientMan.GetString())?.GetComponent<SimulationView>();
                }

                if (_view6 == null)
                {
                    _view6 = _viewGrid2.transform.Find(StringCode.Treat_DetailCourse_StepAbbr.GetString())?.GetComponent<SimulationView>();
                }
            }
        }

        /// <summary>
        /// Maps slots 0 to 2 onto the first grid's views and 3 to 5 onto the second grid's. Any
        /// other number is logged and yields null.
        /// </summary>
        private SimulationView GetLayoutSimulationView(int idx)
        {
            switch (idx)
            {
                case 0:
                    return View1;
                case 1:
                    return View2;
                case 2:
                    return View3;
                case 3:
                    return View4;
                case 4:
                    return View5;
                case 5:
                    return View6;
            }

            TalmeroDebug.LogError($"Unexpected idx value {idx}");
            return null;
        }

        private void RefreshViewGroup()
        {
            if (_simulationGroupVM == null)
                return;

            var simulationViews = _simulationGroupVM.PlanHeaders;
            var viewCount = simulationViews.Count;
            // With more than four plans, the error is logged and the current layout is left
            // untouched.
            if (viewCount > 4)
            {
                TalmeroDebug.LogError($"Unexpected SimulationGroup view count {viewCount}");
                return;
            }

            // The second grid is shown only for four plans, which the layout splits two and two.
            ViewGrid1.SetActive(viewCount >= 1);
            ViewGrid2.SetActive(viewCount == 4);
            
            // Plan i goes to slot indices[i]. With four plans, slot 2 is skipped, so the third
            // plan lands in slot 3, the first slot of the second grid.
            var indices = viewCount switch
            {
                1 => new[] { 0 },
                2 => new[] { 0, 1 },
                3 => new[] { 0, 1, 2 },
                4 => new[] { 0, 1, 3, 4 },
                _ => System.Array.Empty<int>(),
            };
            
            var layoutMask = new bool[6];
            for (var i = 0; i < indices.Length; ++i)
            {
                var idx = indices[i];
                layoutMask[idx] = true;
            }
            
            // Every slot is unbound first, even the ones reused below, so no slot keeps a binding
            // from an earlier layout. Unused slots are also hidden.
            for (var i = 0; i < 6; ++i)
            {
                var simulationView = GetLayoutSimulationView(i);
                
                simulationView.UnbindAll();
                
                if (!layoutMask[i])
                    simulationView.gameObject.SetActive(false);
            }
            
            // Each used slot is shown, told how many views share the screen, and bound to its
            // plan. Its item spacing is then resized without awaiting.
            for (var i = 0; i < indices.Length; ++i)
            {
                var idx = indices[i];
                var simulationView = GetLayoutSimulationView(idx);
                var simulationViewModel = simulationViews[i];
                
                simulationView.gameObject.SetActive(true);
                simulationView.SetCameraZoomViewMode(indices.Length);
                simulationView.Bind(simulationViewModel);
                simulationView.ResizeItemSpacing().Forget();
            }
        }
        
        /// <summary>
        /// Each handled change rebuilds the whole layout rather than updating a single slot. Other
        /// change types are ignored.
        /// </summary>
        private void SimulationViews_CollectionChanged(object sender, CollectionChangedEventArgs<SimulationViewModel> args)
        {
            switch (args.Action)
            {
                // An insert is raised as Add.
                case CollectionChangeType.Add:
                    RefreshViewGroup();
                    break;
                case CollectionChangeType.Remove:
                    RefreshViewGroup();
                    break;
                case CollectionChangeType.Clear:
                    RefreshViewGroup();
                    break;
                case CollectionChangeType.Reset:
                    RefreshViewGroup();
                    break;
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanListViewModel simulationGroupVM)
            {
                this._simulationGroupVM = simulationGroupVM!;
                // Removing before adding keeps a repeated bind from subscribing the handler twice.
                this._simulationGroupVM.HeadersChanged -= SimulationViews_CollectionChanged;
                this._simulationGroupVM.HeadersChanged += SimulationViews_CollectionChanged;
                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            // Builds the first layout from the plans already in the list, because the handler
            // reacts only to later changes.
            RefreshViewGroup();
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentPlanListViewModel simulationGroupVM)
            {
                // Clearing the field first makes any later RefreshViewGroup call return at once.
                this._simulationGroupVM = null;
                
                simulationGroupVM.HeadersChanged -= SimulationViews_CollectionChanged;
            }
        }

        #endregion Overrides of TalmeroView
    }
}
