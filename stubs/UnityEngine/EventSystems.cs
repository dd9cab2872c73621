// Stand-in for the Unity engine's event system (see README.md): the current EventSystem and its
// selected object (selecting sends OnSelect/OnDeselect to the handlers on the objects). Nothing is
// raycast, so the pointer is never over a UI object and no pointer events are raised by the engine.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The base of the UI components.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        internal bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 scrollDelta { get; set; }
    }

    /// <summary>
    /// Tracks the selected UI object. EventSystem.current is the last one enabled.
    /// </summary>
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        private GameObject _currentSelected;
        private bool _selecting;

        public static EventSystem current => _systems.Count > 0 ? _systems[_systems.Count - 1] : null;

        public GameObject currentSelectedGameObject => _currentSelected;
        internal bool alreadySelecting => _selecting;

        /// <summary>
        /// Nothing is raycast in the stand-in, so the pointer is over no UI object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;

        /// <summary>
        /// Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            var pointer = new BaseEventData(this);
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _currentSelected) return;
            _selecting = true;
            try
            {
                if (_currentSelected != null)
                    foreach (var handler in _currentSelected.GetComponents<IDeselectHandler>())
                        if (handler is Behaviour b && b.isActiveAndEnabled) handler.OnDeselect(pointer);
                _currentSelected = selected;
                if (_currentSelected != null)
                    foreach (var handler in _currentSelected.GetComponents<ISelectHandler>())
                        if (handler is Behaviour b && b.isActiveAndEnabled) handler.OnSelect(pointer);
            }
            finally
            {
                _selecting = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Remove(this);
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }
    }
}
