/*
 * Gives the tests one loaded plug-in and a fresh game per test. The static constructor runs on
 * first use of Host: it makes a temporary BepInEx root, hooks a log listener and starts the
 * chainloader on the plug-in's assembly. Start resets input, network mode and the log before each
 * game. The Press helpers hold a key or pad control for one frame and release it on the next, so
 * both the down and the up frame run. Tests share this static log and input state, which is why
 * parallel runs are switched off for the assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MenuOverhaul.Tests
{
    // The host's part for the tests: loads the plug-in once as BepInEx does, then each test starts
    // the game anew and drives it frame by frame.
    internal static class Host
    {
        public static readonly string Root;
        public static readonly List<LogEventArgs> Log = new List<LogEventArgs>();
        public static readonly List<LogEventArgs> LoadLog;

        private sealed class Listener : ILogListener
        {
            public void LogEvent(object sender, LogEventArgs e) { lock (Log) Log.Add(e); }
            public void Dispose() { }
        }

        static Host()
        {
            Root = Directory.CreateTempSubdirectory("MenuOverhaul.Tests").FullName;
            Chainloader.Initialize(Root);
            BepInEx.Logging.Logger.Listeners.Add(new Listener());
            Chainloader.Start(typeof(Plugin).Assembly);
            // This keeps what loading logged, because Start clears Log for each test.
            LoadLog = new List<LogEventArgs>(Log);
        }

        public static string ConfigFile => Path.Combine(Root, "config", Plugin.Guid + ".cfg");

        // A fresh lobby: no pads, no keys held, offline, the log cleared.
        public static PauseManager Start()
        {
            // Devices is a read-only view of the list DetachDevice removes from, so the loop walks
            // a copy.
            foreach (InputDevice d in InputManager.Devices.ToList()) InputManager.DetachDevice(d);
            Input.ReleaseAll();
            MatchmakingHandler.IsNetworkMatch = false;
            Log.Clear();
            Game.Start();
            return Object.FindObjectOfType<PauseManager>();
        }

        /// <summary>
        /// LogLevel is a flag set, so an entry counts if any of its bits is Warning, Error or
        /// Fatal.
        /// </summary>
        public static IEnumerable<string> Problems =>
            Log.Where(e => (e.Level & (LogLevel.Warning | LogLevel.Error | LogLevel.Fatal)) != 0).Select(e => e.Data.ToString());

        public static void Press(KeyCode k)
        {
            Input.SetKey(k, true);
            Engine.Frame();
            Input.SetKey(k, false);
            Engine.Frame();
        }

        public static void Press(InputDevice d, InputControlType t)
        {
            d.SetControl(t, true);
            Engine.Frame();
            d.SetControl(t, false);
            Engine.Frame();
        }

        public static InputDevice Pad(string name, InputDeviceStyle style = InputDeviceStyle.XboxOne)
        {
            InputDevice d = new InputDevice(name, style);
            InputManager.AttachDevice(d);
            return d;
        }

        // A pad that joins with Start.
        public static InputDevice Join(string name, InputDeviceStyle style = InputDeviceStyle.XboxOne)
        {
            InputDevice d = Pad(name, style);
            Press(d, InputControlType.Action1);
            return d;
        }

        public static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        public static string Text(Transform t)
        {
            // Inactive children count too, and the result is null when no text component is found.
            TMP_Text text = t.GetComponentInChildren<TMP_Text>(true);
            return text != null ? text.text : null;
        }
    }
}
