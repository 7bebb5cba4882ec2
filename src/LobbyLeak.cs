namespace MenuOverhaul
{
    using System;
    using HarmonyLib;
    using InControl;

    // The game's ControllerHandler subscribes to InputManager.OnDeviceDetached in Start and never
    // unsubscribes, so the handler of an earlier lobby is still called after it is destroyed.
    // A destroyed handler takes itself off instead of running.
    internal static class LobbyLeak
    {
        private static readonly System.Reflection.MethodInfo detached = AccessTools.Method(typeof(ControllerHandler), "OnDeviceDetached");

        public static void Init()
        {
            new Harmony(Plugin.Guid).Patch(detached,
                prefix: new HarmonyMethod(typeof(LobbyLeak), nameof(Prefix)));
        }

        private static bool Prefix(ControllerHandler __instance)
        {
            if (__instance != null) return true;
            InputManager.OnDeviceDetached -= (Action<InputDevice>)Delegate.CreateDelegate(typeof(Action<InputDevice>), __instance, detached);
            return false;
        }
    }
}
