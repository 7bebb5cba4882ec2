// Stand-in for InControl's InputDevice (not InControl's code): a pad whose buttons and left stick the host sets between frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        // A value as it is now and as the previous frame saw it; a change shows in the first frame run after it.
        private sealed class Held<T>
        {
            public T Now, Before;
            public int Frame = int.MinValue;

            public void Set(T v)
            {
                // InControl moves each control's current value into its last value once per update
                // tick; here Before is taken only at the first Set before a frame, so a press and
                // a release both made before the same frame leave Before and Now false, and
                // WasPressed never fires. From the second frame after a Set on, Read(true) gives
                // Now, so LastValue equals Value.
                if (Time.frameCount + 1 != Frame) Before = Now;
                Now = v;
                Frame = Time.frameCount + 1;
            }

            public T Read(bool last) => last && Time.frameCount == Frame ? Before : Now;
        }

        private static readonly InputControlType[] ButtonTypes =
        {
            InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
            InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.LeftTrigger, InputControlType.RightTrigger,
            InputControlType.LeftStickButton, InputControlType.RightStickButton,
            InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.DPadLeft, InputControlType.DPadRight,
            InputControlType.Back, InputControlType.Start, InputControlType.Select, InputControlType.System,
            InputControlType.Options, InputControlType.Pause, InputControlType.Menu, InputControlType.Share,
            InputControlType.Home, InputControlType.View, InputControlType.Plus, InputControlType.Minus,
            InputControlType.Create, InputControlType.Command
        };

        // The buttons Command stands for (any of them pressed = Command pressed).
        private static readonly InputControlType[] CommandTypes =
        {
            InputControlType.Command, InputControlType.Start, InputControlType.Back, InputControlType.Select,
            InputControlType.System, InputControlType.Options, InputControlType.Pause, InputControlType.Menu,
            InputControlType.Share, InputControlType.Home, InputControlType.View, InputControlType.Plus,
            InputControlType.Minus, InputControlType.Create
        };

        public static readonly InputDevice Null = new InputDevice("None");

        private readonly Dictionary<InputControlType, Held<bool>> buttons = new Dictionary<InputControlType, Held<bool>>();
        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        private readonly Held<Vector2> leftStick = new Held<Vector2>(), rightStick = new Held<Vector2>();

        public InputDevice() : this("") { }
        public InputDevice(string name) : this(name, InputDeviceStyle.Unknown) { }

        public InputDevice(string name, InputDeviceStyle style)
        {
            Name = name;
            DeviceStyle = style;
            foreach (var t in ButtonTypes)
            {
                var b = buttons[t] = new Held<bool>();
                controls[t] = new InputControl(t, last => b.Read(last) ? 1f : 0f);
            }

            controls[InputControlType.Command] = new InputControl(InputControlType.Command, last => Any(CommandTypes, last));
            AnyButton = new InputControl(InputControlType.None, last => Any(ButtonTypes, last, true));

            LeftStick = new TwoAxisInputControl(leftStick.Read, InputControlType.LeftStickUp, InputControlType.LeftStickDown,
                InputControlType.LeftStickLeft, InputControlType.LeftStickRight);
            RightStick = new TwoAxisInputControl(rightStick.Read, InputControlType.RightStickUp, InputControlType.RightStickDown,
                InputControlType.RightStickLeft, InputControlType.RightStickRight);
            DPad = new TwoAxisInputControl(DPadAt, InputControlType.DPadUp, InputControlType.DPadDown,
                InputControlType.DPadLeft, InputControlType.DPadRight);
            Direction = new TwoAxisInputControl(last =>
            {
                Vector2 v = DPadAt(last), s = leftStick.Read(last);
                return new Vector2(Math.Clamp(v.x + s.x, -1f, 1f), Math.Clamp(v.y + s.y, -1f, 1f));
            });

            AddAxis(LeftStick, InputControlType.LeftStickUp, InputControlType.LeftStickDown, InputControlType.LeftStickLeft,
                InputControlType.LeftStickRight, InputControlType.LeftStickX, InputControlType.LeftStickY, leftStick.Read);
            AddAxis(RightStick, InputControlType.RightStickUp, InputControlType.RightStickDown, InputControlType.RightStickLeft,
                InputControlType.RightStickRight, InputControlType.RightStickX, InputControlType.RightStickY, rightStick.Read);
            controls[InputControlType.DPadX] = new InputControl(InputControlType.DPadX, last => DPadAt(last).x);
            controls[InputControlType.DPadY] = new InputControl(InputControlType.DPadY, last => DPadAt(last).y);
        }

        private void AddAxis(TwoAxisInputControl s, InputControlType up, InputControlType down, InputControlType left,
            InputControlType right, InputControlType x, InputControlType y, Func<bool, Vector2> read)
        {
            controls[up] = s.Up;
            controls[down] = s.Down;
            controls[left] = s.Left;
            controls[right] = s.Right;
            controls[x] = new InputControl(x, last => read(last).x);
            controls[y] = new InputControl(y, last => read(last).y);
        }

        private float Button(InputControlType t, bool last) => buttons[t].Read(last) ? 1f : 0f;

        private Vector2 DPadAt(bool last) => new Vector2(
            Button(InputControlType.DPadRight, last) - Button(InputControlType.DPadLeft, last),
            Button(InputControlType.DPadUp, last) - Button(InputControlType.DPadDown, last));

        private float Any(InputControlType[] types, bool last, bool skipDPad = false)
        {
            foreach (var t in types)
            {
                if (skipDPad && t >= InputControlType.DPadUp && t <= InputControlType.DPadRight) continue;
                if (buttons[t].Read(last)) return 1f;
            }

            return 0f;
        }

        public string Name { get; protected set; }
        public InputDeviceStyle DeviceStyle { get; protected set; }
        public bool IsAttached { get; internal set; }

        public InputControl GetControl(InputControlType type) =>
            controls.TryGetValue(type, out var c) ? c : InputControl.Null;

        public InputControl Action1 => controls[InputControlType.Action1];
        public InputControl Action2 => controls[InputControlType.Action2];
        public InputControl Action3 => controls[InputControlType.Action3];
        public InputControl Action4 => controls[InputControlType.Action4];
        public InputControl LeftBumper => controls[InputControlType.LeftBumper];
        public InputControl RightBumper => controls[InputControlType.RightBumper];
        public InputControl LeftTrigger => controls[InputControlType.LeftTrigger];
        public InputControl RightTrigger => controls[InputControlType.RightTrigger];
        public InputControl LeftStickButton => controls[InputControlType.LeftStickButton];
        public InputControl RightStickButton => controls[InputControlType.RightStickButton];
        public InputControl DPadUp => controls[InputControlType.DPadUp];
        public InputControl DPadDown => controls[InputControlType.DPadDown];
        public InputControl DPadLeft => controls[InputControlType.DPadLeft];
        public InputControl DPadRight => controls[InputControlType.DPadRight];
        public InputControl Command => controls[InputControlType.Command];
        public bool CommandIsPressed => Command.IsPressed;
        public bool CommandWasPressed => Command.WasPressed;
        public bool CommandWasReleased => Command.WasReleased;

        // Pressed while any button is (face, shoulder, trigger, stick and command buttons; not the d-pad).
        public InputControl AnyButton { get; }
        public bool AnyButtonIsPressed => AnyButton.IsPressed;
        public bool AnyButtonWasPressed => AnyButton.WasPressed;
        public bool AnyButtonWasReleased => AnyButton.WasReleased;

        public TwoAxisInputControl LeftStick { get; }
        public TwoAxisInputControl RightStick { get; }
        public TwoAxisInputControl DPad { get; }
        // The d-pad and the left stick added together.
        public TwoAxisInputControl Direction { get; }

        // Host side. InputDevice.Null ignores all of it.
        public void SetControl(InputControlType type, bool pressed)
        {
            if (this == Null) return;
            switch (type)
            {
                // InControl reads a stick from the pad's analog input; here a digital direction
                // sets its axis to exactly 1 or -1 and its release sets that axis to 0. For
                // example, left then right then releasing right gives x as -1, 1, then 0, even
                // though left is still held.
                case InputControlType.LeftStickUp: StickDir(leftStick, 0f, 1f, pressed); break;
                case InputControlType.LeftStickDown: StickDir(leftStick, 0f, -1f, pressed); break;
                case InputControlType.LeftStickLeft: StickDir(leftStick, -1f, 0f, pressed); break;
                case InputControlType.LeftStickRight: StickDir(leftStick, 1f, 0f, pressed); break;
                case InputControlType.RightStickUp: StickDir(rightStick, 0f, 1f, pressed); break;
                case InputControlType.RightStickDown: StickDir(rightStick, 0f, -1f, pressed); break;
                case InputControlType.RightStickLeft: StickDir(rightStick, -1f, 0f, pressed); break;
                case InputControlType.RightStickRight: StickDir(rightStick, 1f, 0f, pressed); break;
                default:
                    if (!buttons.TryGetValue(type, out var b))
                        throw new ArgumentException("Not a button: " + type, nameof(type));
                    if (b.Now == pressed) return;
                    b.Set(pressed);
                    break;
            }

            if (pressed) InputManager.Used(this);
        }

        private void StickDir(Held<Vector2> s, float x, float y, bool pressed)
        {
            var v = s.Now;
            if (x != 0f) v.x = pressed ? x : 0f;
            if (y != 0f) v.y = pressed ? y : 0f;
            s.Set(v);
        }

        public void SetLeftStick(Vector2 value) => SetStick(leftStick, value);
        public void SetRightStick(Vector2 value) => SetStick(rightStick, value);

        private void SetStick(Held<Vector2> s, Vector2 value)
        {
            if (this == Null || (s.Now.x == value.x && s.Now.y == value.y)) return;
            s.Set(value);
            if (Math.Abs(value.x) > 0.5f || Math.Abs(value.y) > 0.5f) InputManager.Used(this);
        }

        public void ReleaseAll()
        {
            foreach (var b in buttons.Values)
                if (b.Now) b.Set(false);
            SetStick(leftStick, Vector2.zero);
            SetStick(rightStick, Vector2.zero);
        }

        public override string ToString() => "InputDevice(" + Name + ", " + DeviceStyle + ")";
    }
}
