// Stand-in for InControl's PlayerAction and PlayerActionSet (not InControl's code): named actions bound to pad controls (read on the set's Device) and to keys.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet() { Actions = actions.AsReadOnly(); }

        // The pad the pad bindings are read on; null reads none of them (key bindings still count).
        public InputDevice Device { get; set; }
        public bool Enabled { get; set; } = true;
        public ReadOnlyCollection<PlayerAction> Actions { get; }

        public PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        public PlayerAction GetPlayerActionByName(string name)
        {
            foreach (var a in actions)
                if (a.Name == name) return a;
            return null;
        }

        public void Reset()
        {
            foreach (var a in actions) a.ResetBindings();
        }

        internal void Add(PlayerAction action) => actions.Add(action);
    }

    public class PlayerAction : OneAxisInputControl
    {
        private readonly List<InputControlType> defaults = new List<InputControlType>(), bindings = new List<InputControlType>();
        private readonly List<KeyCode> defaultKeys = new List<KeyCode>(), keys = new List<KeyCode>();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            Bindings = bindings.AsReadOnly();
            KeyBindings = keys.AsReadOnly();
            owner?.Add(this);
        }

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public bool Enabled { get; set; } = true;
        public ReadOnlyCollection<InputControlType> Bindings { get; }
        // Stand-in convenience: the keyboard keys bound (read through UnityEngine.Input).
        public ReadOnlyCollection<KeyCode> KeyBindings { get; }

        public void AddDefaultBinding(InputControlType control)
        {
            if (control == InputControlType.None) return;
            if (!defaults.Contains(control)) defaults.Add(control);
            if (!bindings.Contains(control)) bindings.Add(control);
        }

        public void AddDefaultBinding(KeyCode key)
        {
            if (!defaultKeys.Contains(key)) defaultKeys.Add(key);
            if (!keys.Contains(key)) keys.Add(key);
        }

        public bool AddBinding(InputControlType control)
        {
            if (control == InputControlType.None || bindings.Contains(control)) return false;
            bindings.Add(control);
            return true;
        }

        public bool HasBinding(InputControlType control) => bindings.Contains(control);
        public void RemoveBinding(InputControlType control) => bindings.Remove(control);

        public void ClearBindings()
        {
            bindings.Clear();
            keys.Clear();
        }

        public void ResetBindings()
        {
            ClearBindings();
            bindings.AddRange(defaults);
            keys.AddRange(defaultKeys);
        }

        protected override float Read(bool last)
        {
            if (!Enabled || (Owner != null && !Owner.Enabled)) return 0f;
            float v = 0f;
            // With no Device this stub skips the pad bindings entirely. In InControl, a set whose
            // Device is null reads InputManager.ActiveDevice instead.
            var device = Owner?.Device;
            if (device != null)
                foreach (var t in bindings) v = Math.Max(v, device.GetControl(t).ValueAt(last));
            foreach (var k in keys)
                if (KeyHeld(k, last)) v = 1f;
            return v;
        }

        // A key as it is now, or as the previous frame saw it; Mouse0-Mouse6 read the mouse buttons too.
        private static bool KeyHeld(KeyCode k, bool last)
        {
            bool held = Input.GetKey(k), down = Input.GetKeyDown(k), up = Input.GetKeyUp(k);
            int m = k - KeyCode.Mouse0;
            if (m >= 0 && m <= 6)
            {
                held |= Input.GetMouseButton(m);
                down |= Input.GetMouseButtonDown(m);
                up |= Input.GetMouseButtonUp(m);
            }

            return last ? (held ? !down : up) : held;
        }
    }
}
