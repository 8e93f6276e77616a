// A stand-in for Unity's UI and TextMeshPro, not a rebuild of them: only the members the game's scripts use,
// and Invoke for the host to click a button. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveAllListeners() => listeners.Clear();
            public void Invoke() => listeners.ToList().ForEach(call => call()); // as Unity, the listeners as they were when the click came
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Component
    {
        /// <summary>
        /// Starts as null and keeps a null set on it, unlike Unity's Text, which starts empty and
        /// turns null into an empty string.
        /// </summary>
        public string text { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text { get; set; }
    }
}
