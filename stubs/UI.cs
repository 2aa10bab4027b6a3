/*
 * Plain stand-in for Unity UI, TextMesh Pro and the Input System: the state that the game sets and
 * reads, and events that the host program raises as a player's click, slide, typing or key would.
 * Nothing is drawn and no device is read.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new();
        public void AddListener(Action call) => _listeners.Add(call);
        public void Invoke() { foreach (Action call in _listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T>
    {
        private readonly List<Action<T>> _listeners = new();
        public void AddListener(Action<T> call) => _listeners.Add(call);
        public void Invoke(T value) { foreach (Action<T> call in _listeners.ToArray()) call(value); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable
    {
        public UnityEvent onClick = new();
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new();
        [SerializeField] private float _value;

        /// <summary>Clamped to the range; a change raises onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public Material fontSharedMaterial;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public UnityEvent<string> onValueChanged = new();
        public UnityEvent<string> onEndEdit = new();
        public UnityEvent<string> onSubmit = new();
        [SerializeField] private string _text = "";

        /// <summary>A change raises onValueChanged, as typing and setting the text do in Unity.</summary>
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (value == _text) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void MoveTextEnd(bool shift) { }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            internal object _value;

            /// <summary>The value raised; a button reads 1, a vector is widened or narrowed to the asked type.</summary>
            public T ReadValue<T>() where T : struct
            {
                object v = _value ?? 1f;
                if (v is T t) return t;
                if (typeof(T) == typeof(Vector2) && v is Vector3 v3) return (T)(object)(Vector2)v3;
                if (typeof(T) == typeof(Vector3) && v is Vector2 v2) return (T)(object)(Vector3)v2;
                if (typeof(T) == typeof(float) && v is Vector2 f2) return (T)(object)f2.x;
                return default;
            }
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;
        private bool _pressed;

        public InputAction(string name = null) => this.name = name;
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>Stand-in for a device: a press (or a held value) starts the action once and performs it on each change.</summary>
        public void Press(object value = null)
        {
            if (!enabled) return;
            CallbackContext context = new() { _value = value };
            if (!_pressed) started?.Invoke(context);
            _pressed = true;
            performed?.Invoke(context);
        }

        /// <summary>Stand-in for a device: letting go cancels the action.</summary>
        public void Release()
        {
            if (!enabled || !_pressed) return;
            _pressed = false;
            canceled?.Invoke(default);
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action;
    }
}
