// Stand-in for InControl's input controls (not InControl's code): one- and two-axis controls read from state the host sets between frames.
using System;
using UnityEngine;

namespace InControl
{
    public class OneAxisInputControl
    {
        // read(false) is the value now, read(true) the value the previous frame saw.
        private readonly Func<bool, float> read;

        protected OneAxisInputControl() { }
        internal OneAxisInputControl(Func<bool, float> read) { this.read = read; }

        protected virtual float Read(bool last) => read != null ? read(last) : 0f;
        internal float ValueAt(bool last) => Read(last);

        public float Value => Read(false);
        public float LastValue => Read(true);
        /// <summary>
        /// InControl's controls apply dead zones, sensitivity and a state threshold when they
        /// update; this stub applies none, and counts a control as pressed only when its value is
        /// above a fixed 0.5, so a negative axis value, such as LeftStickX at -1, never reads as
        /// pressed here.
        /// </summary>
        public bool IsPressed => Value > 0.5f;
        public bool LastState => LastValue > 0.5f;
        public bool State => IsPressed;
        public bool WasPressed => IsPressed && !LastState;
        public bool WasReleased => !IsPressed && LastState;
        public bool HasChanged => Value != LastValue;

        public static implicit operator bool(OneAxisInputControl c) => c != null && c.IsPressed;
        public static implicit operator float(OneAxisInputControl c) => c != null ? c.Value : 0f;
    }

    public class InputControl : OneAxisInputControl
    {
        public static readonly InputControl Null = new InputControl(InputControlType.None, _ => 0f);

        internal InputControl(InputControlType target, Func<bool, float> read) : base(read) { Target = target; }

        public InputControlType Target { get; }
        public string Handle => Target.ToString();
    }

    public class TwoAxisInputControl
    {
        private readonly Func<bool, Vector2> read;

        internal TwoAxisInputControl(Func<bool, Vector2> read, InputControlType up = InputControlType.None,
            InputControlType down = InputControlType.None, InputControlType left = InputControlType.None,
            InputControlType right = InputControlType.None)
        {
            this.read = read;
            Up = new InputControl(up, last => Math.Max(0f, read(last).y));
            Down = new InputControl(down, last => Math.Max(0f, -read(last).y));
            Left = new InputControl(left, last => Math.Max(0f, -read(last).x));
            Right = new InputControl(right, last => Math.Max(0f, read(last).x));
        }

        public Vector2 Value => read(false);
        public Vector2 Vector => read(false);
        public Vector2 LastValue => read(true);
        public float X => Value.x;
        public float Y => Value.y;
        public InputControl Up { get; }
        public InputControl Down { get; }
        public InputControl Left { get; }
        public InputControl Right { get; }
        public bool IsPressed => Up.IsPressed || Down.IsPressed || Left.IsPressed || Right.IsPressed;
        public bool LastState => Up.LastState || Down.LastState || Left.LastState || Right.LastState;
        public bool State => IsPressed;
        public bool WasPressed => IsPressed && !LastState;
        public bool WasReleased => !IsPressed && LastState;
        public bool HasChanged => Value.x != LastValue.x || Value.y != LastValue.y;

        public static implicit operator bool(TwoAxisInputControl c) => c != null && c.IsPressed;
        public static implicit operator Vector2(TwoAxisInputControl c) => c != null ? c.Value : Vector2.zero;
    }
}
