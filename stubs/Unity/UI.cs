// Stand-in for the Unity engine's UI and events (UnityEngine.UI, UnityEngine.Events): plain
// components that hold what the scripts and the player read and set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color;
        public int fontSize = 14;
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        /// <summary>Raised when the user finishes typing.</summary>
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
