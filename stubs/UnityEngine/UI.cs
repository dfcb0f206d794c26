// Stand-in for the game engine's UI parts, written for this project: Graphic (Image, RawImage, Text), Button, Toggle,
// InputField and ScrollRect. They hold their state; the host reads it to show the screen as text and to tap.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public partial class Image : Graphic
    {
        public Sprite overrideSprite;
    }

    public partial class RawImage : Graphic
    {
        public Texture texture;
    }

    public partial class Text : Graphic
    {
        public string text = "";
        public Text() { color = new Color(0.196f, 0.196f, 0.196f, 1); }
    }

    public partial class Selectable : Behaviour
    {
        public bool interactable = true;
        public void Select() { }
    }

    public partial class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public partial class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;

        /// <summary>Setting a new value calls the onValueChanged listeners, as a tap does.</summary>
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public partial class InputField : Selectable
    {
        public string text = "";
        public void ActivateInputField() { }
    }

    public partial class ScrollRect : Behaviour
    {
        public bool vertical = true;
    }
}
