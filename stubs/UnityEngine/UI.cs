// Stand-in for the game engine's UnityEngine.UI, which cannot be had here: Text, Image, Button, Slider and
// LayoutElement with the state that the scripts read and set. Nothing is drawn; the console player prints it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class UIBehaviour : Behaviour
    {
        public bool IsActive() { return isActiveAndEnabled; }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            color = ((Graphic)source).color;
            enabled = ((Graphic)source).enabled;
        }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            text = ((Text)source).text;
            fontSize = ((Text)source).fontSize;
        }
    }

    public class Button : UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click, as the event system gives it to an active, enabled button.
        public void Press()
        {
            if (IsActive())
                onClick.Invoke();
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            onClick = (ButtonClickedEvent)((Button)source).onClick.Clone(remap);
            enabled = ((Button)source).enabled;
        }
    }

    public class Slider : UIBehaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        float current;

        public float minValue = 0f, maxValue = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // onValueChanged fires when the value changes.
        public float value
        {
            get { return current; }
            set
            {
                // The value is only clamped here, while the engine's Slider also rounds it when
                // wholeNumbers is set.
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            Slider s = (Slider)source;
            minValue = s.minValue;
            maxValue = s.maxValue;
            current = s.current;
            onValueChanged = (SliderEvent)s.onValueChanged.Clone(remap);
            enabled = s.enabled;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            preferredWidth = ((LayoutElement)source).preferredWidth;
        }
    }
}
