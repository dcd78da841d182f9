// Stand-in for Unity's UI controls (Selectable, Button, Toggle, Slider, Scrollbar, InputField, ColorBlock):
// plain state and events, no pointer input. A click is `button.onClick.Invoke()`.
// Listener lists are not serialized, so Instantiate gives each copy its own (as Unity does for runtime listeners).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        Color m_NormalColor;
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public static ColorBlock defaultColorBlock => new ColorBlock { m_NormalColor = Color.white };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        Image m_Image;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        // The target graphic: the Image on this object unless one is set.
        public Image image
        {
            get { if (m_Image == null) m_Image = GetComponent<Image>(); return m_Image; }
            set => m_Image = value;
        }

        /// <summary>
        /// Only Normal or Disabled here, chosen by interactable alone; Unity also reports states
        /// such as Highlighted and Pressed from pointer and selection input.
        /// </summary>
        protected SelectionState currentSelectionState => m_Interactable ? SelectionState.Normal : SelectionState.Disabled;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; m_OnValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable { }

    public class InputField : Selectable
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_CharacterLimit;

        public string text
        {
            get => m_Text;
            // Unity's InputField also raises its onValueChanged when text is set; this stub has no
            // such event and only stores the text, cut to characterLimit when that is above zero.
            set
            {
                string v = value ?? string.Empty;
                m_Text = m_CharacterLimit > 0 && v.Length > m_CharacterLimit ? v.Substring(0, m_CharacterLimit) : v;
            }
        }

        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = value; text = m_Text; } }
    }
}
