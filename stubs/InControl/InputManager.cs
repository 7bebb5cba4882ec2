// Stand-in for InControl's InputManager (not InControl's code): the attached pads and the active one, attached and detached by the host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    public static class InputManager
    {
        private static readonly List<InputDevice> devices = new List<InputDevice>();
        private static InputDevice active;

        public static ReadOnlyCollection<InputDevice> Devices { get; } = devices.AsReadOnly();

        // The last attached device that got a press, else InputDevice.Null.
        public static InputDevice ActiveDevice => active ?? InputDevice.Null;

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        public static void AttachDevice(InputDevice inputDevice)
        {
            if (inputDevice == null || inputDevice == InputDevice.Null || devices.Contains(inputDevice)) return;
            devices.Add(inputDevice);
            inputDevice.IsAttached = true;
            OnDeviceAttached?.Invoke(inputDevice);
        }

        public static void DetachDevice(InputDevice inputDevice)
        {
            if (inputDevice == null || !devices.Remove(inputDevice)) return;
            inputDevice.IsAttached = false;
            OnDeviceDetached?.Invoke(inputDevice);
            if (active == inputDevice)
            {
                active = null;
                OnActiveDeviceChanged?.Invoke(ActiveDevice);
            }
        }

        // Host side: detaches every device (each raises OnDeviceDetached).
        public static void Reset()
        {
            for (int i = devices.Count - 1; i >= 0; i--) DetachDevice(devices[i]);
            active = null;
        }

        internal static void Used(InputDevice d)
        {
            if (!d.IsAttached || active == d) return;
            active = d;
            OnActiveDeviceChanged?.Invoke(d);
        }
    }
}
