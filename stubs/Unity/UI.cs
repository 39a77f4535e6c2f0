// Unity stand-in: UnityEngine.Events and the UnityEngine.UI controls the project uses. They keep
// their state and fire their events as Unity's do; nothing is drawn. The player's `show` command
// prints them (Describe).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToList()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        internal override string Describe() { return "\"" + text + "\""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        internal override string Describe()
        {
            return sprite == null ? null : "[image " + sprite.texture.width + "x" + sprite.texture.height + "]";
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>What a click reaches: an active, interactable control.</summary>
        internal bool Clickable { get { return interactable && isActiveAndEnabled; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        internal override string Describe() { return interactable ? "[button]" : "[button, off]"; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (value == null) return;
                value.toggles.Add(this);
                if (on) value.NotifyToggleOn(this);
            }
        }

        /// <summary>As in Unity: in a group that does not allow switching off, the last toggle on stays on.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (toggleGroup != null && (on || (!toggleGroup.AnyTogglesOn() && !toggleGroup.allowSwitchOff)))
                {
                    on = true;
                    toggleGroup.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(on);
            }
        }

        internal override void CopyTo(Component copy, Dictionary<Object, Object> map)
        {
            Toggle t = (Toggle)copy;
            t.interactable = interactable;
            t.on = on;
        }

        internal override string Describe() { return "[toggle " + (on ? "on" : "off") + (interactable ? "" : ", off") + "]"; }
    }

    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff;

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in toggles.ToList())
            {
                if (t != toggle && t.isOn) t.isOn = false;
            }
        }

        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }

        internal override void CopyTo(Component copy, Dictionary<Object, Object> map) { }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string value = string.Empty;
        public int caretPosition;
        public int selectionAnchorPosition;

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? string.Empty;
                if (this.value == v) return;
                this.value = v;
                caretPosition = Mathf.Clamp(caretPosition, 0, v.Length);
                selectionAnchorPosition = Mathf.Clamp(selectionAnchorPosition, 0, v.Length);
                onValueChanged.Invoke(v);
            }
        }

        internal override string Describe() { return "[input \"" + value + "\"" + (interactable ? "" : ", off") + "]"; }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// This is a plain field in this stub. Unity's Slider.value is a property that clamps to
        /// minValue and maxValue and fires onValueChanged.
        /// </summary>
        public float value;
        internal override string Describe() { return "[slider " + value.ToString("0.00") + "]"; }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// This is a plain field in this stub. Unity's Scrollbar.value clamps to 0..1 and fires
        /// onValueChanged.
        /// </summary>
        public float value;
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }
}
