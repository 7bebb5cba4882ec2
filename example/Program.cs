// The host's part: loads the plug-in as BepInEx's chainloader does, starts the game stand-in,
// runs frames and prints what the pause menu shows.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using TMPro;
using UnityEngine;

string root = Directory.CreateTempSubdirectory("MenuOverhaul.Example").FullName;
Chainloader.Initialize(root);
BepInEx.Logging.Logger.Listeners.Add(new ConsoleLogListener());
Chainloader.Start(typeof(MenuOverhaul.Plugin).Assembly);

Game.Start();
Press(KeyCode.Space);   // a keyboard player joins
Press(KeyCode.Escape);  // and pauses
Engine.Frames(30);

PauseManager pm = UnityEngine.Object.FindObjectOfType<PauseManager>();
Console.WriteLine("PAUSE PANEL");
foreach (Transform b in pm.transform.Find("Menu/Mask/Buttons"))
    Console.WriteLine("  " + Text(b) + (b.gameObject.activeSelf ? "" : "   (hidden)"));
Console.WriteLine("OPTIONS");
foreach (Transform row in pm.transform.Find("Menu/OptionsMask/Options/Grid"))
{
    Transform label = row.Find("Text (1)"), value = row.Find("OptionsButton");
    if (label != null) Console.WriteLine("  " + Text(label) + "   " + (value != null ? Text(value) : "") + (row.gameObject.activeSelf ? "" : "   (hidden)"));
    else if (row.name == "Back") Console.WriteLine("  " + Text(row));
}

static string Text(Transform t)
{
    TMP_Text text = t.GetComponentInChildren<TMP_Text>(true);
    return text != null ? text.text : t.name;
}

static void Press(KeyCode k)
{
    Input.SetKey(k, true);
    Engine.Frame();
    Input.SetKey(k, false);
    Engine.Frame();
}
