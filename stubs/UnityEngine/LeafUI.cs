// Stand-in for UnityEngine.UI's Graphic, Text, Image, Toggle, ToggleGroup, Slider, InputField, GridLayoutGroup and UnityEngine's Canvas (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    // Toggle.onValueChanged: listeners are called in the order they were added.
    public class ToggleEvent
    {
        readonly List<Action<bool>> _listeners = new List<Action<bool>>();

        public void AddListener(Action<bool> call) { _listeners.Add(call); }
        public void Invoke(bool value) {
            foreach (var call in _listeners.ToArray()) call(value);
        }
    }

    public class Toggle : Behaviour
    {
        [SerializeField] bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group {
            get { return m_Group; }
            set {
                if (m_Group != null) m_Group.toggles.Remove(this);
                m_Group = value;
                if (m_Group != null) m_Group.toggles.Add(this);
            }
        }

        // As in Unity: the group switches the others off (raising theirs) before this one's event.
        public bool isOn {
            get { return m_IsOn; }
            set {
                if (m_IsOn == value) return;
                // Switching off always sticks here, while in Unity a toggle in a group without
                // allowSwitchOff turns itself back on when no other toggle of the group is on.
                m_IsOn = value;
                if (value && m_Group != null) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void NotifyToggleOn(Toggle on) {
            foreach (var t in toggles.ToArray()) {
                if (t != on && t != null && t.isOn) t.isOn = false;
            }
        }
    }

    public class Slider : Behaviour
    {
        [SerializeField] float m_Value;
        [SerializeField] float m_MaxValue = 1f;

        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        /// <summary>
        /// The lower bound is fixed at 0 here, while Unity clamps to minValue, which can be set.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Math.Max(0f, Math.Min(m_MaxValue, value)); } }
    }

    public class InputField : Behaviour
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class GridLayoutGroup : Behaviour { }
}
