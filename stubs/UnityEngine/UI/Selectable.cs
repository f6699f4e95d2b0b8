// Stand-in for the Unity engine's uGUI controls (UnityEngine.UI Selectable, Button, Slider, ScrollRect): only the members this project calls.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Unity also has Highlighted and Selected states; here a control is only normal, pressed
        /// or disabled.
        /// </summary>
        protected enum SelectionState
        {
            Normal,
            Pressed,
            Disabled
        }

        bool _interactable = true;
        bool _pressed;

        public SpriteState spriteState { get; set; }

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable != value)
                {
                    _interactable = value;
                    DoStateTransition(currentSelectionState, false);
                }
            }
        }

        // Off also when an enabled CanvasGroup above turns interaction off.
        public bool IsInteractable()
        {
            return _interactable && !CanvasGroup.Blocks(transform, g => !g.interactable);
        }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : _pressed ? SelectionState.Pressed : SelectionState.Normal;

        protected override void OnEnable()
        {
            _pressed = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        /// <summary>
        /// Any pointer button counts here and in Button's click; Unity's Selectable and Button
        /// react only to the left button.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            _pressed = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public partial class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float _value;
        float _maxValue = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public float value
        {
            get => _value;
            set => Set(value);
        }

        // Keeps the value within [0, maxValue]; listeners hear only real changes.
        void Set(float v)
        {
            v = System.Math.Min(System.Math.Max(v, 0f), _maxValue);
            if (v != _value)
            {
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public partial class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// The value is only stored here; Unity computes it from the content and viewport, and
        /// setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get; set; }
    }
}
