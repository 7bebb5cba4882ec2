using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MenuOverhaul;

/// <summary>
/// A GRAPHICS row and a KEYBINDINGS row on the options page, and a page of its own
/// for the graphics settings. The page is a clone of the options page's backdrop,
/// cleared down to Back and the row before it. It then gets the graphics rows, with
/// the game's AA row moved over on top.
/// </summary>
static class GraphicsMenu
{
   internal static PauseManager Pause;
   internal static CodeStateAnimation Page;
   internal static OptionsButton OpenRow;
   internal static OptionsButton KeysRow;
   internal static bool Open;
   internal static Selectable First;

   const string Prefix = "MenuOverhaul.";

   /// <summary>The graphics rows on our page, in order.</summary>
   static readonly List<Row> rows = new();

   /// <summary>
   /// Private fields of OptionsButton, reached by name. Refresh writes the index and shown text
   /// straight into them rather than going through the button's own stepping.
   /// </summary>
   static readonly AccessTools.FieldRef<OptionsButton, int> index = AccessTools.FieldRefAccess<OptionsButton, int>("currentIndex");
   static readonly AccessTools.FieldRef<OptionsButton, TextMeshProUGUI> text = AccessTools.FieldRefAccess<OptionsButton, TextMeshProUGUI>("text");

   sealed class Row
   {
      public string Label;
      public ConfigEntryBase Entry;
      public string[] Values;
      public OptionsButton Button;
      public bool Slider;
   }

   /// <summary>The rows our page shows, with the values each one steps through.</summary>
   static void Define()
   {
      rows.Clear();
      Add("BLOOM", Plugin.Bloom, "OFF", "LOW", "DEFAULT", "HIGH");
      Add("VIGNETTE", Plugin.Vignette, "OFF", "LOW", "DEFAULT", "HIGH");
      Add("ABERRATION", Plugin.Aberration, "OFF", "LOW", "DEFAULT", "HIGH");
      Add("PAUSE BLUR", Plugin.PauseBlur, "OFF", "ON");
      Add("BRIGHTNESS", Plugin.Brightness);
      Add("CONTRAST", Plugin.Contrast);
      Add("SATURATION", Plugin.Saturation);
      Add("FILM GRAIN", Plugin.Grain, "OFF", "LOW", "MEDIUM", "HIGH");
   }

   static void Add(string label, ConfigEntryBase entry, params string[] values)
      => rows.Add(new Row { Label = label, Entry = entry, Values = values });

   /// <summary>A 0-100 setting as a slider, with eleven values at ten-point steps.</summary>
   static void Add(string label, ConfigEntry<int> entry)
   {
      var values = new string[11];
      // Slot i holds i*10, so the values run "0", "10" … "100" and a setting's index is the
      // setting divided by ten.
      for (int i = 0; i <= 10; i++) values[i] = (i * 10).ToString();
      rows.Add(new Row { Label = label, Entry = entry, Values = values, Slider = true });
   }

   public static void Build(PauseManager pm)
   {
      Pause = pm;
      Open = false;
      Page = null;
      OpenRow = null;
      KeysRow = null;
      First = null;
      Define();

      try
      {
         var grid = Fixes.Grid(pm.optionsMenu.transform, "Shake");
         var page = grid != null ? grid.parent : null;
         var shake = grid != null ? grid.Find("Shake") : null;
         var aa = grid != null ? grid.Find("AA") : null; // moved onto our page

         if (grid == null || shake == null || aa == null)
         {
            Plugin.Log.LogWarning("The OPTIONS page isn't laid out as expected; graphics settings not added.");
            return;
         }

         var opener = UnityEngine.Object.Instantiate(shake.gameObject, grid, false).transform;
         opener.name = Prefix + "Graphics";
         // Placed straight after AA on the options page.
         opener.SetSiblingIndex(aa.GetSiblingIndex() + 1);
         SetLabel(opener, "GRAPHICS");
         OpenRow = opener.GetComponentInChildren<OptionsButton>();
         OpenRow.values = new[] { "EDIT" };
         OpenRow.GetComponent<Button>().onClick.AddListener(OpenPage);

         var keys = UnityEngine.Object.Instantiate(shake.gameObject, grid, false).transform;
         keys.name = Prefix + "Keybindings";
         // Takes the GRAPHICS row's slot and pushes that row down one, so KEYBINDINGS sits above
         // GRAPHICS.
         keys.SetSiblingIndex(opener.GetSiblingIndex());
         SetLabel(keys, "KEYBINDINGS");
         KeysRow = keys.GetComponentInChildren<OptionsButton>();
         KeysRow.values = new[] { "EDIT" };
         KeysRow.GetComponent<Button>().onClick.AddListener(() => { if (PauseManager.isPaused) Pause.Keybindings(); });

         // Rewires the options column to take in the two new rows. It runs again once AA has left
         // this grid.
         Chain(grid);

         var backdrop = page.parent;
         // The clone goes just after the original backdrop, so it draws on top of it.
         var graphicsMask = UnityEngine.Object.Instantiate(backdrop.gameObject, backdrop.parent, false);
         graphicsMask.name = "GraphicsMask";
         graphicsMask.transform.SetSiblingIndex(backdrop.GetSiblingIndex() + 1);

         // Starts hidden; OpenPage shows it.
         Page = graphicsMask.GetComponent<CodeStateAnimation>();
         Page.state1 = true;

         var graphics = graphicsMask.transform.GetChild(0);
         graphics.name = "Graphics";

         var title = graphics.Find("GameObject/Text");
         if (title != null) title.GetComponent<TMP_Text>().text = "GRAPHICS";

         var g = graphics.Find("Grid");

         // Kept: Back and the row just before it.
         var back = g.Find("Back");
         // Null when Back is missing or is the grid's first child.
         var beforeBack = back != null && back.GetSiblingIndex() > 0 ? g.GetChild(back.GetSiblingIndex() - 1) : null;
         var keep = new HashSet<Transform> { back, beforeBack };

         // The page's own Shake row is the template. It is one of the strays destroyed below, so
         // the rows must be built first.
         BuildRows(g, g.Find("Shake"), 0);
         foreach (var r in rows) keep.Add(r.Button.transform.parent);

         var strays = new List<GameObject>();
         foreach (Transform t in g)
            if (!keep.Contains(t)) strays.Add(t.gameObject);
         // Destroy only takes effect at the end of the frame, so deactivating hides the strays at
         // once.
         foreach (var s in strays) { s.SetActive(false); UnityEngine.Object.Destroy(s); }

         // Removed with DestroyImmediate, so no SelectMe copied with the page is left after this
         // call.
         foreach (var sel in graphicsMask.GetComponentsInChildren<SelectMe>(true))
            UnityEngine.Object.DestroyImmediate(sel);

         aa.SetParent(g, false);
         aa.SetSiblingIndex(0); // on top, above our rows
         // With AA gone, the options column is rebuilt so nothing there still points at it.
         Chain(grid);

         var aaButton = aa.GetComponentInChildren<OptionsButton>().GetComponent<Selectable>();
         var arrows = graphics.Find("Arrows");
         if (arrows != null)
         {
            // Left and right go to the page's arrows. ChainPage copies this navigation before
            // changing it, so these links survive.
            var nav = aaButton.navigation;
            nav.selectOnLeft = Sel(arrows.Find("Left"));
            nav.selectOnRight = Sel(arrows.Find("Right"));
            aaButton.navigation = nav;
         }

         First = aaButton;
         // The column runs AA, the graphics rows, then Back. The row kept before Back is not in
         // it.
         ChainPage(g, back, aaButton);
         Refresh();
      }
      catch (Exception e)
      {
         Plugin.Log.LogError("Couldn't add the graphics settings: " + e);
      }
   }

   /// <summary>Clones the template once per row, into the grid from slot at onward.</summary>
   static void BuildRows(Transform grid, Transform template, int at)
   {
      for (int i = 0; i < rows.Count; i++)
      {
         var row = UnityEngine.Object.Instantiate(template.gameObject, grid, false).transform;
         row.name = Prefix + rows[i].Entry.Definition.Key;
         row.SetSiblingIndex(at + i);

         SetLabel(row, rows[i].Label);
         var button = row.GetComponentInChildren<OptionsButton>();
         foreach (var s in row.GetComponentsInChildren<SelectMe>(true)) UnityEngine.Object.DestroyImmediate(s);
         button.values = rows[i].Values;
         rows[i].Button = button;

         if (rows[i].Slider) Sliders.Add(button);
      }
   }

   /// <summary>Sets every text in a row that isn't part of its button to the label.</summary>
   static void SetLabel(Transform row, string label)
   {
      foreach (var t in row.GetComponentsInChildren<TMP_Text>(true))
         if (t.GetComponentInParent<OptionsButton>() == null)
            t.text = label;
   }

   /// <summary>Wires a grid's active rows into a column that wraps around.</summary>
   static void Chain(Transform grid)
   {
      var column = new List<Selectable>();
      foreach (Transform c in grid)
      {
         // Hidden rows are left out of the column.
         if (!c.gameObject.activeSelf) continue;

         var b = c.GetComponentInChildren<OptionsButton>();
         // A row without an OptionsButton joins through its first Button. A row with neither is
         // skipped.
         var sel = b != null ? b.GetComponent<Selectable>()
                             : c.GetComponentInChildren<Button>();
         if (sel != null) column.Add(sel);
      }

      for (int i = 0; i < column.Count; i++)
      {
         var nav = column[i].navigation;
         nav.mode = Navigation.Mode.Explicit;
         // Adding Count keeps the index non-negative, so the first row's up goes to the last. A
         // single row points at itself, and an empty column is left alone.
         nav.selectOnUp = column[(i + column.Count - 1) % column.Count];
         nav.selectOnDown = column[(i + 1) % column.Count];
         column[i].navigation = nav;
      }
   }

   static Selectable Sel(Transform t) => t != null ? t.GetComponent<Selectable>() : null;

   /// <summary>
   /// One column down the whole page - first row, graphics rows, Back - that wraps
   /// around at both ends.
   /// </summary>
   static void ChainPage(Transform grid, Transform back, Selectable first)
   {
      var col = new List<Selectable>();
      if (first != null) col.Add(first);
      foreach (var r in rows) col.Add(r.Button.GetComponent<Selectable>());
      var backButton = back != null ? back.GetComponentInChildren<Button>() : null;
      if (backButton != null) col.Add(backButton);

      for (int i = 0; i < col.Count; i++)
      {
         var nav = col[i].navigation;
         nav.mode = Navigation.Mode.Explicit;
         nav.selectOnUp = col[(i + col.Count - 1) % col.Count];
         nav.selectOnDown = col[(i + 1) % col.Count];
         col[i].navigation = nav;
      }
   }

   /// <summary>Puts each row's chosen value back on its button.</summary>
   public static void Refresh()
   {
      foreach (var r in rows)
      {
         if (r.Button == null) continue;
         // A bool setting becomes 0 or 1 and an enum its number, which is then used as the index
         // into Values.
         int boxed = Convert.ToInt32(r.Entry.BoxedValue);
         // Sliders map to the nearest step, so 47 gives index 5. RoundToInt sends halves to the
         // even number, so 45 gives 4. Anything out of range is clamped to the ends.
         int i = Mathf.Clamp(r.Slider ? Mathf.RoundToInt(boxed / 10f) : boxed, 0, r.Values.Length - 1);
         index(r.Button) = i;
         // Sliders show the exact setting (47), not the step's label. If the private text field is
         // null, the first child text is used instead.
         Texts.Set(text(r.Button) ?? r.Button.GetComponentInChildren<TextMeshProUGUI>(),
            r.Slider ? boxed.ToString() : r.Values[i]);
      }
   }

   static Row Find(OptionsButton b)
   {
      foreach (var r in rows)
         if (r.Button == b) return r;
      return null;
   }

   /// <summary>Is this one of the settings rows at all?</summary>
   public static bool IsOurs(OptionsButton b)
      => b != null && (b == OpenRow || b == KeysRow || Find(b) != null);

   /// <summary>Steps a row's setting one way or the other.</summary>
   public static void Move(OptionsButton b, int dir)
   {
      var r = Find(b);
      if (r == null) return;

      if (r.Slider)
      {
         // Ten-point steps, clamped to 0-100, so 95 stepped right gives 100.
         r.Entry.BoxedValue = Mathf.Clamp(Convert.ToInt32(r.Entry.BoxedValue) + dir * 10, 0, 100);
         Refresh();
         return;
      }
      // Two-state settings just flip.
      if (r.Entry.SettingType == typeof(bool))
      {
         // The direction is ignored.
         r.Entry.BoxedValue = !(bool)r.Entry.BoxedValue;
         Refresh();
         return;
      }

      int count = r.Values.Length;
      // Adding count keeps a left step from going negative. With four values, 0 stepped left gives
      // (0 - 1 + 4) % 4 = 3. Enum values are taken to run from 0 to count-1.
      int next = (Convert.ToInt32(r.Entry.BoxedValue) + dir + count) % count;
      r.Entry.BoxedValue = Enum.ToObject(r.Entry.SettingType, next);
      Refresh();
   }

   /// <summary>Shows our page in place of the options page.</summary>
   public static void OpenPage()
   {
      // Opens only from the pause menu, and never twice.
      if (Page == null || Pause == null || !PauseManager.isPaused || Open) return;
      Open = true;
      Pause.isInOptionsMenu = true;
      // As with Page, state1 true hides a page and false shows it.
      Pause.optionsAnim.state1 = true;
      Page.state1 = false;
      // Restarts the timer that Tick waits on before taking input.
      Pause.sinceTransition = 0;

      // On a controller, the first row (AA) is selected. Keyboard use gets no selection here.
      if (!PauseManager.usedKeyboard && First != null)
         Fixes.SelectLater(First.gameObject);
   }

   public static void ClosePage()
   {
      Open = false;
      if (Page != null) Page.state1 = true;
      Pause.optionsAnim.state1 = false;
      Pause.isInOptionsMenu = true;
      Pause.sinceTransition = 0;

      // Selection goes back to the GRAPHICS row that opened the page.
      if (!PauseManager.usedKeyboard && OpenRow != null)
         Fixes.SelectLater(OpenRow.gameObject);
   }

   /// <summary>Shuts the page without bringing the options page back.</summary>
   public static void Hide()
   {
      Open = false;
      // The options page's state is left as it is.
      if (Page != null) Page.state1 = true;
   }

   /// <summary>
   /// While the page is open on a controller and nothing on it is selected, the first
   /// input from a device the pause menu owns selects the page's first row.
   /// </summary>
   public static void Tick()
   {
      if (!Open || Page == null || PauseManager.usedKeyboard) return;

      var es = EventSystem.current;
      if (es == null) return;

      var current = es.currentSelectedGameObject;
      // Does nothing while something on the page is selected, or until sinceTransition reaches 0.3
      // after opening or after the last pick.
      if ((current != null && current.transform.IsChildOf(Page.transform))
            || Pause.sinceTransition < 0.3f) return;

      foreach (var d in InControl.InputManager.Devices)
      {
         if (!PauseLock.Owns(d)) continue;
         bool confirm = d.AnyButton;
         // Stick or D-pad movement of 0.1 or less counts as no input.
         if (!confirm && d.LeftStick.Value.magnitude <= 0.1f && d.DPad.Value.magnitude <= 0.1f) continue;

         if (First != null) Fixes.SelectLater(First.gameObject);
         // Only the first qualifying device acts. The reset holds off another pick for 0.3.
         Pause.sinceTransition = 0f;
         break;
      }
   }
}
