// Stand-in for InControl's InControlInputModule (not InControl's code): moves and submits the selection from a pad, and hover/click from the mouse.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
    public class InControlInputModule : BaseInputModule
    {
        // null = InputManager.ActiveDevice; InputDevice.Null = no device.
        public InputDevice Device { get; set; }
        public bool allowMouseInput = true;

        private readonly List<RaycastResult> hits = new List<RaycastResult>();
        private PointerEventData pointer;

        private EventSystem Events() => eventSystem != null ? eventSystem : EventSystem.current;

        public override void Process()
        {
            var es = Events();
            if (es == null) return;
            var device = Device ?? InputManager.ActiveDevice;
            // No cancel event is ever sent in this stub; InControl's module sends one for its
            // cancel button, Action2 by default.
            if (device != InputDevice.Null && !Move(es, device)) Submit(es, device);
            Mouse(es);
        }

        // A direction pressed this frame on the d-pad or the left stick moves the selection (up, down, left, right first).
        private static bool Move(EventSystem es, InputDevice d)
        {
            var selected = es.currentSelectedGameObject;
            if (selected == null) return false;
            MoveDirection dir;
            // Only a fresh press moves the selection here; InControl's module also repeats the
            // move while a direction is held.
            if (d.DPad.Up.WasPressed || d.LeftStick.Up.WasPressed) dir = MoveDirection.Up;
            else if (d.DPad.Down.WasPressed || d.LeftStick.Down.WasPressed) dir = MoveDirection.Down;
            else if (d.DPad.Left.WasPressed || d.LeftStick.Left.WasPressed) dir = MoveDirection.Left;
            else if (d.DPad.Right.WasPressed || d.LeftStick.Right.WasPressed) dir = MoveDirection.Right;
            else return false;
            var v = dir == MoveDirection.Up ? new Vector2(0f, 1f) : dir == MoveDirection.Down ? new Vector2(0f, -1f)
                : dir == MoveDirection.Left ? new Vector2(-1f, 0f) : new Vector2(1f, 0f);
            ExecuteEvents.Execute(selected, new AxisEventData(es) { moveDir = dir, moveVector = v }, ExecuteEvents.moveHandler);
            return true;
        }

        private static void Submit(EventSystem es, InputDevice d)
        {
            var selected = es.currentSelectedGameObject;
            // Submit is fixed to Action1 in this stub; InControl's module reads it from a settable
            // submitButton field, which defaults to Action1.
            if (selected == null || !d.Action1.WasPressed) return;
            ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        // Pointer enter/exit on what is under the mouse (and its parents), a left click on the topmost hit's click handler.
        private void Mouse(EventSystem es)
        {
            if (pointer == null) pointer = new PointerEventData(es);
            if (!allowMouseInput)
            {
                if (pointer.hovered.Count > 0 || pointer.pointerEnter != null) HandlePointerExitAndEnter(pointer, null);
                return;
            }

            pointer.position = Input.mousePosition;
            pointer.button = PointerEventData.InputButton.Left;
            hits.Clear();
            es.RaycastAll(pointer, hits);
            var hit = FindFirstRaycast(hits);
            pointer.pointerCurrentRaycast = hit;
            var top = hit.gameObject;
            HandlePointerExitAndEnter(pointer, top);
            if (top == null || !Input.GetMouseButtonDown(0)) return;
            var target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(top);
            if (target == null) return;
            pointer.pointerPress = target;
            pointer.clickCount = 1;
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler);
        }
    }
}
