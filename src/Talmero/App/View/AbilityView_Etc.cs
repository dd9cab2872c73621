/*
 * Unity views that show view-model state in a dental treatment scene. They cover a tooth
 * manipulation gizmo, interproximal gap labels and IPR measurement labels drawn as a line with a
 * camera-facing label, and container views that clone a template item for each view-model entry.
 * Each view follows the same cycle: BindImpl accepts only its own view-model type and stores it,
 * InitializeViewImpl pushes the current state into the scene, OnPropertyChangedImpl reacts to
 * named property notifications, and UnbindImpl detaches. Container views subscribe to collection
 * or dictionary change events and rebuild or patch child views, which then bind to the individual
 * item view models. Label views re-test their facing against their step's camera every frame.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Talmero.App.View
{
    /// <summary>
    /// Places itself at the gizmo transform held by a ToothGizmoViewModel2 and binds its rotation
    /// and translation handle components to the matching handle view models.
    /// </summary>
    public class TreatmentToothGizmoView : TalmeroView
    {
        [SerializeField]
        private GameObject _rotationGizmo;

        [SerializeField]
        private TalmeroToggleUI _rotXYBody;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotX;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotY1;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotY2;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotZ;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotMesial;

        [SerializeField]
        private TreatmentToothGizmoComponent _rotDistal;

        [SerializeField]
        private GameObject _translationGizmo;

        [SerializeField]
        private TalmeroToggleUI _transSphere;

        [SerializeField]
        private TreatmentToothGizmoComponent _transX;

        [SerializeField]
        private TreatmentToothGizmoComponent _transY;

        [SerializeField]
        private TreatmentToothGizmoComponent _transZ;

        [SerializeField]
        private TalmeroToggleUI _rootCenter;

        [SerializeField]
        private TalmeroToggleUI _axisLine;

        /// <summary>
        /// Null while unbound; the update helpers and Update check it before reading any gizmo
        /// state.
        /// </summary>
        private ToothGizmoViewModel2 _viewModel;

        /// <summary>
        /// Splits the view model's GizmoTransform matrix into a position and a rotation and applies
        /// both in local space, so the gizmo is placed relative to its parent, not in world space.
        /// </summary>
        private void UpdateCenterPosition()
        {
            if (_viewModel == null)
                return;
            var matrix = _viewModel.GizmoTransform;
            var position = matrix.ExtractPosition();
            var rotation = matrix.ExtractRotation();

            transform.localPosition = position.Convert();
            transform.localRotation = rotation.Convert();
        }

        private void UpdateRootCenterPosition()
        {
            if (_viewModel == null)
                return;
            // Drops the root-center toggle straight below the gizmo origin by GizmoScale; a scale
            // of 2 puts it at local (0, -2, 0).
            _rootCenter.transform.localPosition = new Vector3(0, -_viewModel.GizmoScale, 0);
        }

        /// <summary>
        /// Polls the view model's dirty flag each frame and asks it to recompute the gizmo
        /// position; this view's own transform is refreshed only through OnPropertyChangedImpl, not
        /// here.
        /// </summary>
        private void Update()
        {
            if (_viewModel == null)
                return;

            if (!_viewModel._isDirtyPosition)
                return;

            _viewModel.UpdatePosition();
        }

        /// <summary>
        /// Returns false for any other view-model type. _rootCenter is bound to ToggleOff and
        /// _axisLine to ToggleOn, and each handle component is bound to its handle view model;
        /// UnbindImpl releases exactly the same pairs.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothGizmoViewModel2 vm)
            {
                _viewModel = vm;
                _rootCenter.Bind(_viewModel.ToggleOff);
                _axisLine.Bind(_viewModel.ToggleOn);
                _rotX.Bind(_viewModel.RotAxisXHandle);
                _rotY1.Bind(_viewModel.RotAxisYHandle);
                _rotY2.Bind(_viewModel.RotAxisYSecondHandle);
                _rotZ.Bind(_viewModel.RotAxisZHandle);
                _rotMesial.Bind(_viewModel.RotLeftHandle);
                _rotDistal.Bind(_viewModel.RotRightHandle);
                _transX.Bind(_viewModel.TrsAxisXHandle);
                _transY.Bind(_viewModel.TrsAxisYHandle);
                _transZ.Bind(_viewModel.TrsAxisZHandle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches only when given the currently bound view model, so unbinding a different one
        /// leaves the live bindings in place.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_viewModel == viewModel)
            {
                _rootCenter.Unbind(_viewModel.ToggleOff);
                _axisLine.Unbind(_viewModel.ToggleOn);
                _rotX.Unbind(_viewModel.RotAxisXHandle);
                _rotY1.Unbind(_viewModel.RotAxisYHandle);
                _rotY2.Unbind(_viewModel.RotAxisYSecondHandle);
                _rotZ.Unbind(_viewModel.RotAxisZHandle);
                _rotMesial.Unbind(_viewModel.RotLeftHandle);
                _rotDistal.Unbind(_viewModel.RotRightHandle);
                _transX.Unbind(_viewModel.TrsAxisXHandle);
                _transY.Unbind(_viewModel.TrsAxisYHandle);
                _transZ.Unbind(_viewModel.TrsAxisZHandle);
                _viewModel = null;
            }
        }

        /// <summary>
        /// Reads _viewModel without a null check, so it relies on BindImpl having stored a view
        /// model first; visibility is applied before both positions.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            gameObject.SetActive(_viewModel.Visible);
            UpdateRootCenterPosition();
            UpdateCenterPosition();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm != _viewModel)
                return;
            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
            // Names are matched against string-table entries: the first match moves only the root
            // center, the second moves the whole gizmo, and any other name is ignored.
            if (name == StringTables.StringTable.GetString344())
            {
                UpdateRootCenterPosition();
                return;
            }
            if (name == StringTables.StringTable.GetString341())
            {
                UpdateCenterPosition();
                return;
            }
        }
    }

    /// <summary>
    /// Draws one interproximal gap label as a line from between two points outward, with a
    /// camera-facing value label at its end whose border color depends on IsFlagged.
    /// </summary>
    public class EditIPRItemView : TalmeroView
    {
        /// <summary>
        /// Border color used when IsFlagged is true; _gapColor is used otherwise.
        /// </summary>
        [SerializeField]
        private Color _overlapColor = new Color(0.898f, 0.224f, 0.208f);

        [SerializeField]
        private Color _gapColor = new Color(0.129f, 0.588f, 0.953f);

        [SerializeField]
        private TalmeroText _valueText;

        [SerializeField]
        private Image _boxBorder;

        [SerializeField]
        private LineRenderer _lineRender;

        [SerializeField]
        private BillboardView _billboard;

        [SerializeField]
        private UnityEngine.Canvas _canvas;

        [SerializeField]
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Serialized, but UpdateLayer overwrites it with the camera for the view model's Step;
        /// TestFade does nothing while it is null.
        /// </summary>
        [SerializeField]
        private Camera _targetCamera;

        private GapLabelViewModel _viewModel;

        private void UpdatePosition()
        {
            // The line starts at the midpoint of Point1 and Point2 and runs Size units along
            // Direction; the label sits at the far end. For example Point1 (0,0,0), Point2 (2,0,0),
            // Direction (0,1,0), Size 3 gives a line from (1,0,0) to (1,3,0).
            var start = (_viewModel.Point1 + _viewModel.Point2) * 0.5f;
            var end = start + _viewModel.Direction * _viewModel.Size;
            _lineRender.SetPosition(0, start.Convert());
            _lineRender.SetPosition(1, end.Convert());
            _canvas.transform.position = end.Convert();
        }

        private void UpdateLayer()
        {
            // Looks up the camera for the current Step; if none is found, the billboard, canvas
            // and fade target all receive null through the null-conditional access.
            var camera = SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(_viewModel.Step);
            _billboard.SetCamera(camera?.Camera);
            // Canvas and line are moved, with all their children, onto the separate layers that
            // Step maps them to.
            _canvas.transform.ChangeLayerRecursively(_viewModel.Step.GetArrowCanvasLayer());
            _lineRender.transform.ChangeLayerRecursively(_viewModel.Step.GetArrowLineLayer());
            _canvas.worldCamera = camera?.Camera;
            _targetCamera = camera?.Camera;
        }
        private void UpdateTextColorImpl()
        {
            // _boxBorder is optional; without it the flag changes nothing visible.
            if (_boxBorder != null)
                _boxBorder.color = _viewModel.IsFlagged ? _overlapColor : _gapColor;
        }

        /// <summary>
        /// Hides label and line when they face away from the camera. It is skipped while no camera
        /// is set or the view model is missing or hidden, and in that case the objects keep their
        /// last active state.
        /// </summary>
        private void TestFade()
        {
            if (_targetCamera == null) return;

            if (_viewModel == null || !_viewModel.Visible) return;

            // The direction is flattened onto the horizontal plane; a purely vertical direction
            // becomes the zero vector, which gives a dot product of 0 and an angle of 90 degrees
            // below.
            Vector3 normal = _viewModel.Direction.Convert();
            normal.y = 0f;
            normal.Normalize();

            Vector3 viewDir = _targetCamera.transform.forward;

            // The camera counts as looking from above or below when its forward vector is within
            // about 37 degrees of vertical (absolute cosine above 0.8).
            bool fromTop = Mathf.Abs(Vector3.Dot(viewDir, Vector3.up)) > 0.8f;

            if (fromTop)
            {
                // Here the full, unflattened direction is used, and the label shows only when the
                // dot product is positive. For example, direction (0,-1,0) with a camera looking
                // straight down gives a dot product of 1, so the label shows.
                normal = _viewModel.Direction.Convert();
                bool inside = Vector3.Dot(normal, viewDir) > 0f;
                _canvasGroup.alpha = 1;

                _canvas.gameObject.SetActive(inside);
                _lineRender.gameObject.SetActive(inside);
            }
            else
            {
                float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normal, viewDir), -1f, 1f)) * Mathf.Rad2Deg;

                // InverseLerp maps 90 to 150 degrees onto 0 to 1, so the 0.2 threshold needs an
                // angle above 102 degrees (90 + 0.2 × 60). At 90 degrees or less, including the
                // zero-vector case, the label is hidden.
                bool baseVisible = Mathf.InverseLerp(90, 150, angle) > 0.2f;
                _canvas.gameObject.SetActive(baseVisible);
                _lineRender.gameObject.SetActive(baseVisible);
            }
        }

        /// <summary>
        /// Runs the facing test every frame, because camera movement raises no property
        /// notification in this view.
        /// </summary>
        private void Update()
        {
            TestFade();
        }

        /// <summary>
        /// Only the label text is bound to a child widget; geometry, color and layers are pushed by
        /// this view itself.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is GapLabelViewModel vm)
            {
                _valueText.Bind(vm.LabelText);
                _viewModel = vm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: UpdateLayer sets _targetCamera and the billboard camera before
        /// UpdateBillboard and TestFade use them.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            UpdatePosition();
            UpdateLayer();
            UpdateTextColorImpl();

            _billboard.UpdateBillboard();
            gameObject.SetActive(_viewModel.Visible);

            TestFade();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm != _viewModel)
                return;
            // A change to either endpoint, the direction or the length recomputes both line points
            // and the label position together.
            if (name == nameof(_viewModel.Point1) || name == nameof(_viewModel.Point2) ||
                name == nameof(_viewModel.Direction) || name == nameof(_viewModel.Size))
            {
                UpdatePosition();
                return;
            }
            if (name == nameof(_viewModel.IsFlagged))
            {
                UpdateTextColorImpl();
                return;
            }
            if (name == nameof(_viewModel.Step))
            {
                UpdateLayer();
                return;
            }
            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
        }

        /// <summary>
        /// Accepts any GapLabelViewModel: it unbinds the label text from the one passed in and
        /// clears the stored view model.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is GapLabelViewModel vm)
            {
                _valueText.Unbind(vm.LabelText);
                _viewModel = null;
            }
        }
    }

    /// <summary>
    /// Keeps one EditIPRItemView clone per entry of GapLabels, parents each under the upper or
    /// lower container by its ModelKind, and shows the containers according to ActiveModelKind.
    /// </summary>
    public class EditIPRView : TalmeroView
    {
        /// <summary>
        /// Template that InitializeViewImpl hides and CreateEditIprItems clones for every gap
        /// label.
        /// </summary>
        [SerializeField]
        private EditIPRItemView _baseItem;

        [SerializeField]
        private GameObject _upper;

        [SerializeField]
        private GameObject _lower;

        /// <summary>
        /// Holds the clones made from _baseItem; DestroyEditIprItems destroys them and empties the
        /// list.
        /// </summary>
        private readonly List<EditIPRItemView> _items = new List<EditIPRItemView>();

        private InterproximalGapViewModel _viewModel;

        private void CreateEditIprItems()
        {
            if (_viewModel == null)
                return;

            // Every rebuild is complete: existing clones are destroyed before one is created per
            // gap label, so afterwards the list matches the collection.
            DestroyEditIprItems();

            foreach (var item in _viewModel.GapLabels)
            {
                // Any ModelKind other than exactly Upper, including a combined flag value, is
                // placed under _lower.
                var t = item.ModelKind == ModelType.Upper ? _upper.transform : _lower.transform;

                var instance = Instantiate(_baseItem, t);
                instance.Bind(item);
                _items.Add(instance);
            }
        }

        private void DestroyEditIprItems()
        {
            foreach (var item in _items)
                Destroy(item.gameObject);
            _items.Clear();
        }

        /// <summary>
        /// Add, Remove, Replace and Reset all trigger a full rebuild instead of patching single
        /// items; Clear only destroys. Other actions are ignored.
        /// </summary>
        private void Items_CollectionChanged(object sender, CollectionChangedEventArgs<GapLabelViewModel> e)
        {
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                case CollectionChangeType.Remove:
                case CollectionChangeType.Replace:
                case CollectionChangeType.Reset:
                    CreateEditIprItems();
                    break;
                case CollectionChangeType.Clear:
                    DestroyEditIprItems();
                    break;
            }
        }

        private void UpdateContent()
        {
            if (_viewModel == null)
                return;

            // ActiveModelKind is tested as flags, so both containers can be active at once, or
            // neither.
            _upper.SetActive(_viewModel.ActiveModelKind.HasFlag(ModelType.Upper));
            _lower.SetActive(_viewModel.ActiveModelKind.HasFlag(ModelType.Lower));
        }

        protected override void InitializeViewImpl()
        {
            gameObject.SetActive(_viewModel.Visible);
            // Hides the template so only its clones appear.
            _baseItem.gameObject.SetActive(false);

            CreateEditIprItems();
            UpdateContent();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is InterproximalGapViewModel vm)
            {
                _viewModel = vm;
                // Removing the handler before adding it keeps a single subscription when the same
                // view model is bound again.
                _viewModel.GapLabels.CollectionChanged -= Items_CollectionChanged;
                _viewModel.GapLabels.CollectionChanged += Items_CollectionChanged;
                return true;
            }
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel == _viewModel)
            {
                _viewModel.GapLabels.CollectionChanged -= Items_CollectionChanged;
                _viewModel = null;
            }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (name == nameof(_viewModel.ActiveModelKind))
            {
                UpdateContent();
                return;
            }

            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
        }
    }

    /// <summary>
    /// Maps each integer key of the view model's layers dictionary to its own IPRView clone. It
    /// patches the map per added, replaced or removed key and rebuilds everything only on Reset.
    /// </summary>
    public class IPRGroupView : TalmeroView
    {
        [SerializeField]
        private IPRView _iprView;
        /// <summary>
        /// Keys are layers-dictionary keys; each value is a clone of _iprView that this view
        /// creates and destroys.
        /// </summary>
        private readonly Dictionary<int, IPRView> _iprDictionary = new Dictionary<int, IPRView>();

        private ScreenLayerViewModel _viewModel;

        private void DestroyIPRItems()
        {
            foreach (var kvp in _iprDictionary)
                Destroy(kvp.Value.gameObject);
            _iprDictionary.Clear();
        }

        private void CreateIPRItems()
        {
            if (_viewModel == null)
                return;

            DestroyIPRItems();

            // Clones are created as siblings of the template under its parent, not under this
            // view.
            var parent = _iprView.transform.parent;

            foreach (var kvp in _viewModel.layers)
            {
                var key = kvp.Key;
                var iprVm = kvp.Value;

                var view = Instantiate(_iprView, parent);
                view.Bind(iprVm);
                _iprDictionary[key] = view;
            }
        }

        /// <summary>
        /// Unbinds the clone before destroying it and dropping its key; a key with no clone is
        /// ignored.
        /// </summary>
        private void RemoveIPR(int key, IprOverlayViewModel value)
        {
            if (_iprDictionary.TryGetValue(key, out var view))
            {
                view.UnbindAll();
                Destroy(view.gameObject);
                _iprDictionary.Remove(key);
            }
        }

        /// <summary>
        /// An existing key keeps its clone and rebinds it to the new view model, while a new key
        /// gets a fresh clone, so each key ends with exactly one view.
        /// </summary>
        private void AddOrReplaceIPR(int key, IprOverlayViewModel value)
        {
            var parent = _iprView.transform.parent;

            if (_iprDictionary.TryGetValue(key, out var view))
            {
                view.UnbindAll();
                view.Bind(value);
            }
            else
            {
                var instance = Instantiate(_iprView, parent);
                instance.Bind(value);
                _iprDictionary[key] = instance;
            }
        }


        private void IPRDictionary_CollectionChanged(object sender, DictionaryChangedEventArgs<int, IprOverlayViewModel> e)
        {
            switch (e.Action)
            {
                case DictionaryChangeType.Add:
                case DictionaryChangeType.Replace:
                    foreach (var addedItem in e.NewItems)
                    {
                        AddOrReplaceIPR(addedItem.Key, addedItem.Value);
                    }
                    break;

                case DictionaryChangeType.Remove:
                    foreach (var removedItem in e.OldItems)
                    {
                        RemoveIPR(removedItem.Key, removedItem.Value);
                    }
                    break;

                // Clear destroys every clone without unbinding it first.
                case DictionaryChangeType.Clear:
                    DestroyIPRItems();
                    break;

                case DictionaryChangeType.Reset:
                    // Reset rebuilds every entry from the view model's dictionary.
                    CreateIPRItems();
                    break;
            }

        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ScreenLayerViewModel vm)
            {
                _viewModel = vm;
                _viewModel.layers.CollectionChanged -= IPRDictionary_CollectionChanged;
                _viewModel.layers.CollectionChanged += IPRDictionary_CollectionChanged;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other container views, this one returns early when no view model is bound.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            if (_viewModel == null)
                return;
            gameObject.SetActive(_viewModel.Visible);
            // The template stays hidden; only its clones are shown.
            _iprView.gameObject.SetActive(false);
            CreateIPRItems();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm != _viewModel)
                return;
            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_viewModel == viewModel)
            {
                _viewModel.layers.CollectionChanged -= IPRDictionary_CollectionChanged;
                _viewModel = null;
            }
        }
    }

    /// <summary>
    /// Draws one IPR measurement label with the same line-and-billboard geometry and facing test as
    /// EditIPRItemView, plus four texts and a toggle for its text window.
    /// </summary>
    public class IPRItemView : TalmeroView
    {
        [SerializeField]
        private TalmeroText _iprValueText;

        [SerializeField]
        private TalmeroToggleButton _iprInfoToggle;

        [SerializeField]
        private TalmeroText _totalValue;

        [SerializeField]
        private TalmeroText _cumulativeValue;

        [SerializeField]
        private TalmeroText _tooltip;

        [SerializeField]
        private LineRenderer _lineRender;

        [SerializeField]
        private BillboardView _billboard;

        [SerializeField]
        private UnityEngine.Canvas _canvas;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private Camera _targetCamera;

        [SerializeField]
        private TalmeroToggleUI _iprTextWindow;

        private ToothMeasureViewModel _viewModel;

        private void UpdatePosition()
        {
            // Line runs from the Point1/Point2 midpoint out by Size along Direction, with the label
            // canvas at its end.
            var start = (_viewModel.Point1 + _viewModel.Point2) * 0.5f;
            var end = start + _viewModel.Direction * _viewModel.Size;
            _lineRender.SetPosition(0, start.Convert());
            _lineRender.SetPosition(1, end.Convert());
            _canvas.transform.position = end.Convert();
        }
        private void UpdateLayer()
        {
            var camera = SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(_viewModel.Step);
            _billboard.SetCamera(camera?.Camera);
            _canvas.transform.ChangeLayerRecursively(_viewModel.Step.GetArrowCanvasLayer());
            _lineRender.transform.ChangeLayerRecursively(_viewModel.Step.GetArrowLineLayer());
            _canvas.worldCamera = camera?.Camera;
            _targetCamera = camera?.Camera;
        }
        /// <summary>
        /// Same rules as EditIPRItemView.TestFade. Seen from above or below, it shows only when
        /// Direction points along the view; otherwise it needs more than 102 degrees between the
        /// flattened direction and the camera forward.
        /// </summary>
        private void TestFade()
        {
            if (_targetCamera == null) return;

            if (_viewModel == null || !_viewModel.Visible) return;

            Vector3 normal = _viewModel.Direction.Convert();
            normal.y = 0f;
            normal.Normalize();

            Vector3 viewDir = _targetCamera.transform.forward;

            bool fromTop = Mathf.Abs(Vector3.Dot(viewDir, Vector3.up)) > 0.8f;

            if (fromTop)
            {
                normal = _viewModel.Direction.Convert();
                bool inside = Vector3.Dot(normal, viewDir) > 0f;
                _canvasGroup.alpha = 1;
                _canvas.gameObject.SetActive(inside);
                _lineRender.gameObject.SetActive(inside);
            }
            else
            {
                float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normal, viewDir), -1f, 1f)) * Mathf.Rad2Deg;

                bool baseVisible = Mathf.InverseLerp(90, 150, angle) > 0.2f;
                _canvas.gameObject.SetActive(baseVisible);
                _lineRender.gameObject.SetActive(baseVisible);
            }
        }

        private void Update()
        {
            TestFade();
        }

        /// <summary>
        /// Binds ValueText to _iprValueText, ToothNumberText to _totalValue, NoteText to
        /// _cumulativeValue, DistanceText to _tooltip and VisibilityToggle to _iprTextWindow;
        /// UnbindImpl reverses all five.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothMeasureViewModel vm)
            {
                _iprValueText.Bind(vm.ValueText);
                _totalValue.Bind(vm.ToothNumberText);
                _cumulativeValue.Bind(vm.NoteText);
                _tooltip.Bind(vm.DistanceText);
                _iprTextWindow.Bind(vm.VisibilityToggle);
                _viewModel = vm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// UpdateLayer must run before UpdateBillboard and TestFade, because both depend on the
        /// camera it assigns.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            UpdatePosition();
            UpdateLayer();
            _billboard.UpdateBillboard();
            gameObject.SetActive(_viewModel.Visible);
            TestFade();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm != _viewModel)
                return;
            if (name == nameof(_viewModel.Point1) || name == nameof(_viewModel.Point2) ||
                name == nameof(_viewModel.Direction) || name == nameof(_viewModel.Size))
            {
                UpdatePosition();
                return;
            }
            if (name == nameof(_viewModel.Step))
            {
                UpdateLayer();
                return;
            }
            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothMeasureViewModel vm)
            {
                _iprValueText.Unbind(vm.ValueText);
                _totalValue.Unbind(vm.ToothNumberText);
                _cumulativeValue.Unbind(vm.NoteText);
                _tooltip.Unbind(vm.DistanceText);
                _iprTextWindow.Unbind(vm.VisibilityToggle);
                _viewModel = null;
            }
        }
    }

    /// <summary>
    /// Container for one IPR overlay: clones an IPRItemView per entry in IprItems under the upper
    /// or lower group and shows those groups from ActiveModelType.
    /// </summary>
    public class IPRView : TalmeroView
    {
        [SerializeField]
        private IPRItemView _baseItem;

        [SerializeField]
        private GameObject _upper;

        [SerializeField]
        private GameObject _lower;

        private readonly List<IPRItemView> _items = new List<IPRItemView>();

        private IprOverlayViewModel _viewModel;

        private void DestroyIPRItems()
        {
            foreach (var item in _items)
                Destroy(item.gameObject);
            _items.Clear();
        }

        private void CreateIPRItems()
        {
            if (_viewModel == null)
                return;

            DestroyIPRItems();

            // Entries whose ModelKind is exactly Upper go under _upper; all others go under
            // _lower.
            foreach (var item in _viewModel.IprItems)
            {
                var t = item.ModelKind == ModelType.Upper ? _upper.transform : _lower.transform;

                var instance = Instantiate(_baseItem, t);
                instance.Bind(item);
                _items.Add(instance);
            }

        }

        private void Items_CollectionChanged(object sender, CollectionChangedEventArgs<ToothMeasureViewModel> e)
        {
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                case CollectionChangeType.Replace:
                    // Add, Replace, Remove and Reset all rebuild the full item list.
                    CreateIPRItems();
                    break;
                case CollectionChangeType.Remove:
                    CreateIPRItems();
                    break;
                case CollectionChangeType.Reset:
                    CreateIPRItems();
                    break;
                // Clear only destroys the clones and does not rebuild them.
                case CollectionChangeType.Clear:
                    DestroyIPRItems();
                    break;
            }
        }

        private void UpdateContent()
        {
            if (_viewModel == null)
                return;

            _upper.SetActive(_viewModel.ActiveModelType.HasFlag(ModelType.Upper));
            _lower.SetActive(_viewModel.ActiveModelType.HasFlag(ModelType.Lower));
        }

        /// <summary>
        /// Requires a bound view model; clones are rebuilt from IprItems before group visibility is
        /// applied.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            gameObject.SetActive(_viewModel.Visible);
            CreateIPRItems();
            UpdateContent();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is IprOverlayViewModel vm)
            {
                _viewModel = vm;
                _viewModel.IprItems.CollectionChanged -= Items_CollectionChanged;
                _viewModel.IprItems.CollectionChanged += Items_CollectionChanged;
                return true;
            }
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_viewModel == viewModel)
            {
                _viewModel.IprItems.CollectionChanged -= Items_CollectionChanged;
                _viewModel = null;
            }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // The content refresh is keyed on a string-table entry, not a nameof expression;
            // Visible shows or hides this whole object.
            if (name == StringTables.StringTable.GetString364())
            {
                UpdateContent();
                return;
            }

            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }
        }
    }

    /// <summary>
    /// Serializable, so Unity can store it in inspector fields; IsValid is false when either string
    /// is null or empty.
    /// </summary>
    [System.Serializable]
    public struct ProgressSpinnerToken
    {
        /// <summary>Atlas에서 꺼낼 그룹 이름</summary>
        public string spriteGroup;

        /// <summary>그룹 내 스프라이트 키</summary>
        public string spriteKey;

        /// <summary>둘 다 채워져 있으면 유효</summary>
        public bool IsValid => !string.IsNullOrEmpty(spriteGroup) && !string.IsNullOrEmpty(spriteKey);
    }
}
