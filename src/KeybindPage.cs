/*
 * Lets every joined controller edit its own four-action layout in a grid on the game's KEYBINDINGS
 * page, alongside the keyboard layout. Build clones the page's existing rows and buttons into a
 * mode row, a hidden grid of cells, player tags, three bottom buttons and a tip. Opened fills the
 * seat list, and ShowPads swaps the keyboard HUD for the grid. Tick runs each frame: it reads each
 * seat's device, moves that seat's cursor, records bindings and calls Draw to repaint. Edits stay
 * in each seat's Pending arrays until SAVE writes them through PadLayout. PauseLock is blocked
 * while the grid is up, and after leaving it a later Tick lifts the block once no non-bot device
 * holds Action1, Action2 or Command.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace MenuOverhaul
{
	// Controller layouts for each joined pad, on the game's own KEYBINDINGS page.
	internal static class KeybindPage
	{
		/// <summary>
		/// The cursor wraps over BottomRow + 1 = 6 rows, but the cell arrays have only ResetRow + 1
		/// = 5 rows, because the bottom row is three separate buttons rather than cells.
		/// </summary>
		private const int ActionRows = 4;
		private const int ResetRow = 4;
		private const int BottomRow = 5;
		/// <summary>
		/// Values of Seat.Bottom, which are also the indices into bottoms and bottomTexts, in
		/// left-to-right order.
		/// </summary>
		private const int Keyboard = 0, Save = 1, Back = 2;

		/// <summary>
		/// Positions are in the table's local space: X(c) gives column centres -60, 90, 240 and
		/// 390, and Y(r) steps down from 265 by 55 per row.
		/// </summary>
		private const float ColumnStep = 150f;
		private const float ColumnWidth = 132f;
		private const float FirstColumn = -60f;
		private const float RowStep = 55f;
		private const float TopRow = 265f;
		private const float CellHeight = 42f;

		// One per joined pad, sorted by player id.
		private sealed class Seat
		{
			public Controller Player;
			/// <summary>
			/// The pad Tick reads; a seat whose device is no longer in InputManager.Devices is
			/// skipped each frame, not removed.
			/// </summary>
			public InputDevice Device;
			public int Column;
			public int Row;    // 0-3 are the actions, 4 is reset, 5 is the bottom row
			/// <summary>
			/// Holds at most two buttons in the order they were first pressed; it is cleared when a
			/// binding is made or cancelled.
			/// </summary>
			public readonly List<InputControlType> Held = new List<InputControlType>();
			/// <summary>
			/// One button array per action row; edits land here and are written out only by
			/// Leave(true).
			/// </summary>
			public InputControlType[][] Pending;
			/// <summary>
			/// The layout as loaded, compared with Pending so that changed cells get an asterisk.
			/// </summary>
			public InputControlType[][] Saved;
			/// <summary>
			/// Set by Action1 on an action row; cleared when the held buttons are released or
			/// Command cancels.
			/// </summary>
			public bool Listening;
			/// <summary>
			/// False when listening starts and true only after a frame with every bindable button
			/// and Command up, so the Action1 that started listening is not taken as the binding.
			/// </summary>
			public bool Armed;
			/// <summary>
			/// Unscaled time before which a held direction does not move the cursor again.
			/// </summary>
			public float RepeatAt;
			/// <summary>
			/// Direction code of the last move: 1 up, 2 down, 3 right, 4 left, 0 none.
			/// </summary>
			public int HeldDir;
			public int Bottom = Save; // which of the three on that row, not its index
			public bool Fresh = true; // must be neutral before its buttons mean anything
		}

		/// <summary>
		/// Filled by Opened and cleared by Closed and Build; its order decides which column each
		/// seat gets in Draw.
		/// </summary>
		private static readonly List<Seat> seats = new List<Seat>();
		private static PauseManager pm;
		private static KeybindingButtonHandler handler;
		private static Transform hud;
		/// <summary>
		/// grid is null until Build succeeds, which is what Built tests; table is the child that
		/// Draw shifts to centre the columns in use.
		/// </summary>
		private static RectTransform grid, table;
		private static Transform arrows;
		private static GameObject noPads;

		// [row, column], where rows 0-3 are the four actions.
		private static Image[,] cells;
		/// <summary>
		/// Same indexing as cells; an entry can be null if the copied button has no text child, and
		/// both Build and Draw check for that.
		/// </summary>
		private static TMP_Text[,] cellTexts;
		private static TMP_Text[] tags;
		/// <summary>
		/// Indexed by Keyboard, Save and Back.
		/// </summary>
		private static Image[] bottoms;
		private static TMP_Text[] bottomTexts;
		/// <summary>
		/// These are defaults until Build copies the game's own button colours.
		/// </summary>
		private static Color boxColor = Color.white;
		private static Color boxText = new Color(0.169f, 0.169f, 0.169f);
		private static Color selColor = new Color(0.12f, 0.12f, 0.16f);
		/// <summary>
		/// The plain and ALT button of each active keyboard row, from top to bottom, used for
		/// wrap-around navigation.
		/// </summary>
		private static readonly List<Selectable[]> keyboardRows = new List<Selectable[]>();
		private static readonly TMP_Text[] tips = new TMP_Text[1];
		private static Selectable arrowLeft, arrowRight, reset, back;
		private static OptionsButton modeButton;
		private static GameObject modeRow, modeGap;
		/// <summary>
		/// Set when the grid is left; while it is set, Tick keeps the PauseLock block until no menu
		/// button is held.
		/// </summary>
		private static bool releasing;
		/// <summary>
		/// Frame of the last Unblock; it starts at -10 so that JustLeft is false before any exit.
		/// </summary>
		private static int leftFrame = -10;
		public static bool PadView;

		public static bool Built { get { return grid != null; } }

		/// <summary>
		/// True only while the grid is showing and the game is paused.
		/// </summary>
		public static bool Busy { get { return PadView && PauseManager.isPaused; } }

		/// <summary>
		/// Resets all state before building. A block left from an earlier grid is lifted at once,
		/// because clearing releasing would leave Tick nothing to lift.
		/// </summary>
		public static void Build(PauseManager pause)
		{
			pm = pause;
			if (PadView || releasing)
			{
				releasing = false;
				PauseLock.Block(false);
			}
			PadView = false;
			grid = null;
			seats.Clear();
			keyboardRows.Clear();
			handler = pm.keybindingMenu.GetComponent<KeybindingButtonHandler>();
			hud = handler != null && handler.KeybindHud != null ? handler.KeybindHud.transform : null;
			Transform bottomRow = hud != null ? hud.Find("THROW") : null;
			Transform topRow = hud != null ? hud.Find("UP") : null;
			Transform spacing = hud != null ? hud.Find("Spacing (1)") : null;
			reset = Sel(hud != null ? hud.Find("Back/Reset") : null);
			back = Sel(hud != null ? hud.Find("Back/Button") : null);
			arrows = handler != null ? handler.transform.Find("Arrows") : null;
			arrowLeft = Sel(arrows != null ? arrows.Find("Left") : null);
			arrowRight = Sel(arrows != null ? arrows.Find("Right") : null);
			Transform keyButton = bottomRow != null ? FindButton(bottomRow, false) : null;
			Transform label = bottomRow != null ? bottomRow.Find("Text (1)") : null;
			// Any lookup above can come back null; if a needed piece is missing, grid stays null,
			// so Built is false and Opened, Closed and Tick return early.
			if (bottomRow == null || topRow == null || spacing == null || reset == null || back == null || arrowLeft == null || keyButton == null || label == null)
			{
				Plugin.Log.LogWarning("KEYBINDINGS isn't laid out as expected; left as the game made it.");
				return;
			}
			Image img = keyButton.GetComponent<Image>();
			Button button = keyButton.GetComponent<Button>();
			if (img != null)
			{
				// The box is the colour the game gives KEYBINDING_BUTTON.
				boxColor = img.color;
			}
			TMP_Text text = keyButton.GetComponentInChildren<TMP_Text>(true);
			if (text != null)
			{
				boxText = text.color;
			}
			if (button != null)
			{
				// The selected fill is the box colour tinted by the highlight colour. For example,
				// white times (0.8, 0.8, 0.8, 0.5) gives (0.8, 0.8, 0.8, 0.5), and alpha is then
				// forced to 1.
				selColor = boxColor * button.colors.highlightedColor;
			}
			selColor.a = 1f;

			// Walks the HUD children from the UP row to the THROW row in sibling order, keeping
			// only active rows that have both buttons; this runs before the mode row and gap are
			// inserted at indices 0 and 1.
			for (int i = topRow.GetSiblingIndex(); i <= bottomRow.GetSiblingIndex(); i++)
			{
				Transform child = hud.GetChild(i);
				if (!child.gameObject.activeSelf)
				{
					continue;
				}
				Selectable left = Sel(FindButton(child, false));
				Selectable right = Sel(FindButton(child, true));
				if (left != null && right != null)
				{
					keyboardRows.Add(new[] { left, right });
				}
			}

			// A copy of the THROW row placed first in the HUD. Its label reads EDITING, and its
			// plain button becomes a one-value option showing KEYBOARD.
			modeRow = UnityEngine.Object.Instantiate(bottomRow.gameObject, hud, false);
			modeRow.name = "MenuOverhaul.Mode";
			modeRow.transform.SetSiblingIndex(0);
			foreach (TMP_Text copy in modeRow.GetComponentsInChildren<TMP_Text>(true))
			{
				if (copy.transform.parent == modeRow.transform)
				{
					copy.text = "EDITING";
				}
			}
			// The copied row loses its KeybindingText and SelectMe components, leaving a plain
			// button whose only click listener is set below.
			foreach (KeybindingText rebind in modeRow.GetComponentsInChildren<KeybindingText>(true))
			{
				UnityEngine.Object.DestroyImmediate(rebind);
			}
			foreach (SelectMe move in modeRow.GetComponentsInChildren<SelectMe>(true))
			{
				UnityEngine.Object.DestroyImmediate(move);
			}
			// The ALT copy is destroyed outright, so the mode row has a single button.
			Transform altCopy = FindButton(modeRow.transform, true);
			if (altCopy != null) UnityEngine.Object.DestroyImmediate(altCopy.gameObject);
			Transform plainCopy = FindButton(modeRow.transform, false);
			// The copy still carries the game's own listener, so it has to be
			// taken off before ours goes on or one click would do both.
			Button plainButton = plainCopy.GetComponent<Button>();
			plainButton.onClick = new Button.ButtonClickedEvent();
			plainButton.onClick.AddListener(Toggle);
			modeButton = plainCopy.gameObject.AddComponent<OptionsButton>();
			modeButton.values = new[] { "KEYBOARD" };
			// Auto-sizing between 20 and 40 with no wrapping keeps the word on one line.
			TMP_Text copyText = plainCopy.GetComponentInChildren<TMP_Text>(true);
			if (copyText != null)
			{
				copyText.enableWordWrapping = false;
				copyText.enableAutoSizing = true;
				copyText.fontSizeMin = 20;
				copyText.fontSizeMax = 40;
			}
			// A copy of the game's spacer goes directly after the mode row.
			modeGap = UnityEngine.Object.Instantiate(spacing.gameObject, hud, false);
			modeGap.name = "MenuOverhaul.ModeSpacing";
			modeGap.transform.SetSiblingIndex(1);
			// Runs after the mode row exists, because the navigation links to that row's button.
			KeyboardNavigation();

			// A 1000 by 800 rectangle centred on the handler that holds every pad-view object; it
			// stays hidden until ShowPads turns it on.
			grid = SFQoL.Ui.Rect(handler.transform, "MenuOverhaul.PadGrid");
			grid.anchoredPosition = Vector2.zero;
			grid.sizeDelta = new Vector2(1000f, 800f);
			grid.gameObject.SetActive(false);
			table = SFQoL.Ui.Rect(grid, "Table");
			table.sizeDelta = grid.sizeDelta;

			// Five rows of cells (the four actions plus RESET) by four columns; seats past the
			// fourth have no column in Draw.
			cells = new Image[ResetRow + 1, 4];
			cellTexts = new TMP_Text[ResetRow + 1, 4];
			tags = new TMP_Text[4];

			for (int r = 0; r <= ResetRow; r++)
			{
				// The RESET row gets no label; its cells read RESET instead.
				string action = r < ActionRows ? PadLayout.Labels[r] : "";
				if (r < ActionRows)
				{
					GameObject actionLabel = UnityEngine.Object.Instantiate(label.gameObject, table, false);
					actionLabel.name = "Label " + action;
					RectTransform nr = (RectTransform)actionLabel.transform;
					nr.anchorMax = nr.anchorMin = new Vector2(0.5f, 0.5f);
					nr.pivot = new Vector2(0f, 0.5f);
					// Labels are left-pivoted at x = -400, the same value Draw takes as the
					// table's left edge when centring.
					nr.anchoredPosition = new Vector2(-400f, Y(r));
					actionLabel.GetComponent<TMP_Text>().text = action;
				}
				for (int c = 0; c < 4; c++)
				{
					GameObject copy = UnityEngine.Object.Instantiate(keyButton.gameObject, table, false);
					copy.name = "Cell " + r + "," + c;
					// A cell is only a picture of a button, so the game's own rebind,
					// selection and button components are taken off it.
					foreach (KeybindingText rebind in copy.GetComponentsInChildren<KeybindingText>(true))
					{
						UnityEngine.Object.DestroyImmediate(rebind);
					}
					foreach (SelectMe move in copy.GetComponentsInChildren<SelectMe>(true))
					{
						UnityEngine.Object.DestroyImmediate(move);
					}
					foreach (Selectable each in copy.GetComponentsInChildren<Selectable>(true))
					{
						UnityEngine.Object.DestroyImmediate(each);
					}
					RectTransform t = (RectTransform)copy.transform;
					t.anchorMax = t.anchorMin = new Vector2(0.5f, 0.5f);
					t.pivot = new Vector2(0.5f, 0.5f);
					t.sizeDelta = new Vector2(ColumnWidth, CellHeight);
					// The RESET row sits 15 below its step: row 4 is at 265 - 220 - 15 = 30
					// instead of 45.
					t.anchoredPosition = new Vector2(X(c), r < ActionRows ? Y(r) : Y(r) - 15f);

					cells[r, c] = copy.GetComponent<Image>();
					// Auto-sized with a ceiling no higher than the game's own size.
					cellTexts[r, c] = copy.GetComponentInChildren<TMP_Text>(true);
					if (cellTexts[r, c] != null)
					{
						TMP_Text bt = cellTexts[r, c];
						bt.enableWordWrapping = false;
						// For example, a game size of 48 gives a range of 16 to 40, while a size
						// of 36 gives 16 to 36.
						bt.fontSizeMax = Mathf.Min(bt.fontSize, 40f);
						bt.fontSizeMin = 16f;
						bt.enableAutoSizing = true;
						// The text is 24 narrower than the 132-wide cell, so 108 wide, leaving 12
						// on each side.
						bt.rectTransform.sizeDelta = new Vector2(ColumnWidth - 24f, bt.rectTransform.sizeDelta.y);
					}
					if (r == ResetRow && cellTexts[r, c] != null)
					{
						cellTexts[r, c].text = "RESET";
					}
				}
			}

			for (int c = 0; c < 4; c++)
			{
				// Tags sit at y = 320 above each column, 55 above the first action row.
				tags[c] = SFQoL.Ui.Text(table, "Tag " + c, "", 45f,
					Color.white, TextAlignmentOptions.Center);
				// The game's own font, so the tags match the rest of the screen.
				tags[c].font = label.GetComponent<TMP_Text>().font;
				tags[c].fontSharedMaterial = label.GetComponent<TMP_Text>().fontSharedMaterial;
				tags[c].rectTransform.sizeDelta = new Vector2(ColumnWidth, 60f);
				tags[c].rectTransform.anchoredPosition = new Vector2(X(c), 320f);
			}

			// The three buttons of the bottom row, copied from the game's BACK button.
			Transform template = back.transform;
			bottoms = new Image[3];
			bottomTexts = new TMP_Text[3];
			string[] names = { "KEYBOARD", "SAVE", "BACK" };
			// KEYBOARD, SAVE and BACK sit at x = -230, 0 and 230, at y = Y(5) - 40 = -50. Their
			// Selectables are removed, so only Tick's own cursor drives them.
			for (int i = 0; i < 3; i++)
			{
				GameObject copy = UnityEngine.Object.Instantiate(template.gameObject, grid, false);
				copy.name = names[i];
				foreach (Selectable s in copy.GetComponentsInChildren<Selectable>(true))
				{
					UnityEngine.Object.DestroyImmediate(s);
				}
				RectTransform t = (RectTransform)copy.transform;
				t.anchorMin = t.anchorMax = new Vector2(0.5f, 0.5f);
				t.pivot = new Vector2(0.5f, 0.5f);
				t.anchoredPosition = new Vector2((i - 1) * 230f, Y(BottomRow) - 40f);
				bottoms[i] = copy.GetComponent<Image>();
				bottomTexts[i] = copy.GetComponentInChildren<TMP_Text>(true);
				if (bottomTexts[i] != null)
				{
					bottomTexts[i].text = names[i];
					bottomTexts[i].enableAutoSizing = true;
					bottomTexts[i].fontSizeMax = bottomTexts[i].fontSize;
					bottomTexts[i].fontSizeMin = 20f;
					RectTransform bt = bottomTexts[i].rectTransform;
					// The text width is the button width less 40, divided by the text's own x
					// scale. For example, a 200-wide button with a 0.5 scale gives 320; a scale
					// near zero is treated as 1.
					float sx = Mathf.Abs(bt.localScale.x) > 0.01f ? Mathf.Abs(bt.localScale.x) : 1f;
					bt.sizeDelta = new Vector2((t.sizeDelta.x - 40f) / sx, bt.sizeDelta.y);
				}
			}

			for (int i = 0; i < tips.Length; i++)
			{
				// Each tip line sits 30 below the one before, starting 110 below the bottom row.
				tips[i] = SFQoL.Ui.Text(grid, "Tip " + i, "", 24f, SFQoL.Ui.Grey, TextAlignmentOptions.Center);
				tips[i].font = label.GetComponent<TMP_Text>().font;
				tips[i].rectTransform.anchoredPosition = new Vector2(0f, Y(BottomRow) - 110f - 30f * i);
			}
			// A placeholder style until ShowPads can name a device.
			SetTip(InControl.InputDeviceStyle.Unknown);

			// Draw shows this only when the seat list is empty.
			noPads = SFQoL.Ui.Text(grid, "NoPads", "NO CONTROLLERS JOINED", 45f, Color.white,
				TextAlignmentOptions.Center).gameObject;
			noPads.GetComponent<TMP_Text>().font = label.GetComponent<TMP_Text>().font;
			((RectTransform)noPads.transform).sizeDelta = new Vector2(900f, 80f);
			((RectTransform)noPads.transform).anchoredPosition = new Vector2(0f, Y(1));
		}

		/// <summary>
		/// Names Action1 in the given style and sizes each tip to its preferred size plus 4 across;
		/// lines needs as many entries as tips.
		/// </summary>
		private static void SetTip(InControl.InputDeviceStyle style)
		{
			string[] lines =
			{
				PadLayout.Name(InputControlType.Action1, style) +
					" ON AN ACTION, THEN HOLD ONE OR TWO BUTTONS AND LET GO TO SET THEM"
			};
			for (int i = 0; i < tips.Length; i++)
			{
				if (tips[i] == null)
				{
					continue;
				}
				tips[i].text = lines[i];
				tips[i].rectTransform.sizeDelta = tips[i].GetPreferredValues(lines[i]) + new Vector2(4f, 0f);
			}
		}

		// The pause's own controller when there is one, otherwise the first seat's.
		private static InControl.InputDeviceStyle TipStyle()
		{
			// Every connected device is checked, so the pauser wins even when it has no seat.
			foreach (InputDevice d in InputManager.Devices)
			{
				if (PauseLock.IsPauser(d))
				{
					return d.DeviceStyle;
				}
			}
			return seats.Count > 0 && seats[0].Device != null ? seats[0].Device.DeviceStyle : InputDeviceStyle.Unknown;
		}

		/// <summary>
		/// For example, X(2) = -60 + 300 = 240 and Y(3) = 265 - 165 = 100.
		/// </summary>
		private static float X(int column) { return FirstColumn + column * ColumnStep; }
		private static float Y(int row) { return TopRow - row * RowStep; }

		private static Selectable Sel(Transform t)
		{
			return t != null ? t.GetComponent<Selectable>() : null;
		}

		// The game's button in a row, the plain one or the ALT.
		private static Transform FindButton(Transform row, bool alt)
		{
			foreach (Transform t in row)
			{
				// Matches by child name: a KeybindingButton ending in _ALT for the ALT button, any
				// other for the plain one. The first match in child order is returned.
				if (t.name.StartsWith("KeybindingButton") && t.name.EndsWith("_ALT") == alt)
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// True only for the OptionsButton added to the mode row; null is never a match.
		/// </summary>
		public static bool IsOurs(OptionsButton b)
		{
			return b != null && b == modeButton;
		}

		/// <summary>
		/// Click listener of the mode row's button; with no seats it does nothing and the keyboard
		/// page stays.
		/// </summary>
		public static void Toggle()
		{
			if (seats.Count > 0)
			{
				ShowPads(true);
			}
		}

		/// <summary>
		/// Navigation is a struct, so it is copied, changed and assigned back for the change to
		/// take effect.
		/// </summary>
		private static void Link(Selectable s, Selectable up, Selectable down, Selectable left, Selectable right)
		{
			Navigation nav = s.navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnUp = up;
			nav.selectOnDown = down;
			nav.selectOnLeft = left;
			nav.selectOnRight = right;
			s.navigation = nav;
		}

		// Wraps at both ends rather than stopping.
		private static void KeyboardNavigation()
		{
			if (keyboardRows.Count == 0)
			{
				return;
			}
			Selectable mode = FindButton(modeRow.transform, false).GetComponent<Selectable>();
			int last = keyboardRows.Count;
			// From the mode button, up goes to BACK, down goes to the first row's plain button,
			// and sideways goes to the page arrows.
			Link(mode, back, keyboardRows[0][0], arrowLeft, arrowRight);
			for (int i = 0; i < last; i++)
			{
				// In each row the two buttons point at each other both ways; going down, the plain
				// column ends at RESET and the ALT column at BACK.
				Link(keyboardRows[i][0],
					i > 0 ? keyboardRows[i - 1][0] : mode,
					i < last - 1 ? keyboardRows[i + 1][0] : reset,
					keyboardRows[i][1], keyboardRows[i][1]);
				Link(keyboardRows[i][1],
					i > 0 ? keyboardRows[i - 1][1] : mode,
					i < last - 1 ? keyboardRows[i + 1][1] : back,
					keyboardRows[i][0], keyboardRows[i][0]);
			}
			// RESET and BACK point at each other sideways, and both go down to the mode button,
			// closing the loop.
			Link(reset, keyboardRows[last - 1][0], mode, back, back);
			Link(back, keyboardRows[last - 1][1], mode, reset, reset);
		}

		/// <summary>
		/// Rebuilds the seat list and opens straight into the grid when there are pads, unless
		/// PauseLock.KeyboardPaused is set.
		/// </summary>
		public static void Opened()
		{
			if (!Built)
			{
				return;
			}
			seats.Clear();
			ControllerHandler ch = ControllerHandler.Instance;
			if (ch != null)
			{
				// By player id rather than array order.
				List<Controller> pads = new List<Controller>();
				foreach (Controller c in ch.players)
				{
					if (PadLayout.IsPad(c))
					{
						pads.Add(c);
					}
				}
				pads.Sort((a, b) => a.playerID.CompareTo(b.playerID));
				foreach (Controller c in pads)
				{
					// Column is the index before the add, so the third pad gets 2. Pending and
					// Saved come from two separate Get calls and are compared element by element.
					seats.Add(new Seat { Player = c, Device = c.PlayerActions.Device, Column = seats.Count,
						Pending = PadLayout.Get(c.playerID), Saved = PadLayout.Get(c.playerID) });
				}
			}
			ShowPads(seats.Count > 0 && !PauseLock.KeyboardPaused);
		}

		/// <summary>
		/// The grid and the keyboard HUD with its arrows are always shown opposite each other.
		/// </summary>
		private static void ShowPads(bool pads)
		{
			bool was = PadView;
			PadView = pads;
			grid.gameObject.SetActive(pads);
			hud.gameObject.SetActive(!pads);
			if (arrows != null)
			{
				arrows.gameObject.SetActive(!pads);
			}
			if (pads)
			{
				if (EventSystem.current != null)
				{
					// With nothing selected, the EventSystem sends no move or submit events to the
					// hidden keyboard buttons.
					EventSystem.current.SetSelectedGameObject(null);
				}
				releasing = false;
				PauseLock.Block(true);
				foreach (Seat s in seats)
				{
					s.Listening = false;
					s.Row = 0;
					s.Fresh = true;
					s.Held.Clear();
				}
				SetTip(TipStyle());
				Draw();
			}
			else
			{
				// Leaving the grid defers the unblock to Tick; if the grid was not showing, the
				// block is lifted at once.
				if (was)
				{
					Unblock();
				}
				else
				{
					PauseLock.Block(false);
				}
				Selectable first = keyboardRows.Count > 0 ? keyboardRows[0][0] : null;
				// The first keyboard button is selected later, and only when
				// PauseManager.usedKeyboard is false.
				if (!PauseManager.usedKeyboard && first != null)
				{
					Fixes.SelectLater(first.gameObject);
				}
			}
		}

		/// <summary>
		/// True on the frame Unblock ran and on the next one. For example, leaving on frame 100
		/// gives true on frames 100 and 101, and false from 102.
		/// </summary>
		public static bool JustLeft
		{
			get { return Time.frameCount - leftFrame <= 1; }
		}

		private static void Unblock()
		{
			releasing = true;
			leftFrame = Time.frameCount;
		}

		/// <summary>
		/// Any non-bot device counts here, not only the seats' pads.
		/// </summary>
		private static bool MenuButtonHeld()
		{
			foreach (InputDevice d in InputManager.Devices)
			{
				if (SFQoL.Compat.IsBotDevice(d))
				{
					continue;
				}
				if (d.Action1.IsPressed || d.Action2.IsPressed || d.Command.IsPressed)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hides the grid and restores the HUD without saving, so Pending edits are dropped with
		/// the seats.
		/// </summary>
		public static void Closed()
		{
			if (!Built)
			{
				return;
			}
			if (PadView)
			{
				Unblock();
			}
			PadView = false;
			seats.Clear();
			grid.gameObject.SetActive(false);
			hud.gameObject.SetActive(true);
			if (arrows != null)
			{
				arrows.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Runs each frame. The release check comes first and runs even when the grid is closed or
		/// unbuilt, so a pending unblock finishes after the grid has gone.
		/// </summary>
		public static void Tick()
		{
			if (releasing && !PadView && !MenuButtonHeld())
			{
				releasing = false;
				PauseLock.Block(false);
			}
			if (!Built || !PadView)
			{
				return;
			}
			// If the pause ended some other way, the grid is closed here instead of being left
			// active.
			if (!PauseManager.isPaused)
			{
				Closed();
				return;
			}
			// True when at least one seat's device is still connected.
			bool padHeld = false;
			foreach (Seat s in seats)
			{
				if (s.Device != null && InputManager.Devices.Contains(s.Device))
				{
					padHeld = true;
					break;
				}
			}
			// A cancel from a device that has no seat here leaves the page.
			foreach (InputDevice d in InputManager.Devices)
			{
				// A cancel counts from the pauser, or from any non-bot device when no seat's pad
				// is connected. Cancels from a seat's own pad are handled in the seat loop below.
				if ((d.Action2.WasPressed || d.CommandWasPressed) && (PauseLock.IsPauser(d) || !padHeld && !SFQoL.Compat.IsBotDevice(d)))
				{
					bool own = false;
					foreach (Seat s in seats)
					{
						if (s.Device == d)
						{
							own = true;
						}
					}
					if (!own)
					{
						Leave(false);
						return;
					}
				}
			}
			Seat pressed = null;
			bool pressedSave = false;
			foreach (Seat s in seats)
			{
				InputDevice d = s.Device;
				if (d == null || !InputManager.Devices.Contains(d))
				{
					continue;
				}
				// A listening seat goes through three stages: it waits until all bindable buttons
				// and Command are up, then lets Command cancel, then collects presses until
				// everything is released.
				if (s.Listening)
				{
					if (!s.Armed)
					{
						bool busy = d.Command.IsPressed;
						foreach (InputControlType type in PadLayout.Bindable)
						{
							if (d.GetControl(type).IsPressed)
							{
								busy = true;
							}
						}
						s.Armed = !busy;
						continue;
					}
					if (d.CommandWasPressed)
					{
						s.Listening = false;
						s.Held.Clear();
						continue;
					}
					bool any = false;
					foreach (InputControlType type in PadLayout.Bindable)
					{
						if (d.GetControl(type).IsPressed)
						{
							any = true;
							// At most two buttons are kept: a third button pressed while two are
							// held is ignored, and a repeated button is not added twice.
							if (!s.Held.Contains(type) && s.Held.Count < 2)
							{
								s.Held.Add(type);
							}
						}
					}
					// Let go of everything, and what is left becomes the binding.
					if (!any && s.Held.Count > 0)
					{
						// For example, holding A then B and releasing both assigns both to the
						// row. Releasing only A keeps both in Held until B is also up.
						PadLayout.Assign(s.Pending, s.Row, s.Held);
						s.Held.Clear();
						s.Listening = false;
						s.Fresh = true;
					}
					continue;
				}
				if (s.Fresh)
				{
					// A seat that arrived with something held has to let it go first.
					if (d.Action1.IsPressed || d.Action2.IsPressed || d.Command.IsPressed)
					{
						continue;
					}
					s.Fresh = false;
				}
				// While a direction is repeating, a seat holding Action1 or Action2 is skipped for
				// this frame.
				if (Time.unscaledTime < s.RepeatAt && (d.Action1.IsPressed || d.Action2.IsPressed))
				{
					continue;
				}
				int vertical = Dir(d, true);
				int horizontal = s.Row == BottomRow ? Dir(d, false) : 0;
				// Vertical input wins over horizontal, and horizontal input is read only on the
				// bottom row, so sideways input elsewhere does nothing.
				int dir = vertical != 0 ? (vertical > 0 ? 1 : 2) : horizontal != 0 ? (horizontal > 0 ? 3 : 4) : 0;
				if (dir == 0)
				{
					s.HeldDir = 0;
				}
				else if (dir != s.HeldDir || Time.unscaledTime >= s.RepeatAt)
				{
					// A new direction moves at once and then waits 0.4 s; holding the same
					// direction repeats the move every 0.12 s.
					s.RepeatAt = Time.unscaledTime + (dir != s.HeldDir ? 0.4f : 0.12f);
					s.HeldDir = dir;
					if (vertical > 0)
					{
						// Up adds 5 modulo 6, which steps back one with wrap: row 0 goes to 5 and
						// row 3 to 2. Down takes row 5 to 0.
						s.Row = (s.Row + BottomRow) % (BottomRow + 1);
					}
					else if (vertical < 0)
					{
						s.Row = (s.Row + 1) % (BottomRow + 1);
					}
					else
					{
						// Right adds 1 and left adds 2, both modulo 3: from SAVE (1), right gives
						// BACK (2) and left gives KEYBOARD (0).
						s.Bottom = (s.Bottom + (horizontal > 0 ? 1 : 2)) % 3;
					}
				}
				if (d.Action1.WasPressed)
				{
					if (s.Row < ActionRows)
					{
						s.Listening = true;
						s.Armed = false;
					}
					else if (s.Row == ResetRow)
					{
						// Only Pending changes, so the reset is lost unless SAVE is chosen.
						s.Pending = PadLayout.Default();
					}
					else
					{
						if (s.Bottom == Keyboard)
						{
							// KEYBOARD leaves the grid at once, and the remaining seats are not
							// processed this frame.
							ShowPads(false);
							return;
						}
						// SAVE or BACK is acted on after the loop; if several seats press one in
						// the same frame, the last in seat order decides.
						pressed = s;
						pressedSave = s.Bottom == Save;
					}
				}
				else if (d.Action2.WasPressed || d.CommandWasPressed)
				{
					// Only the pauser's own pad can leave the page from a seat; the other seats'
					// cancel buttons do nothing here.
					if (PauseLock.IsPauser(d))
					{
						pressed = s;
						pressedSave = false;
					}
				}
			}
			if (pressed != null)
			{
				Leave(pressedSave);
				return;
			}
			Draw();
		}

		/// <summary>
		/// Repaints every cell, tag and bottom button from the seat states. It runs each Tick while
		/// the grid shows, which also drives the pulsing text.
		/// </summary>
		private static void Draw()
		{
			if (noPads != null)
			{
				noPads.SetActive(seats.Count == 0);
			}
			if (seats.Count > 0)
			{
				// Centre the table on the labels and however many columns are in use.
				float left = -400f;
				// With one seat, right = -60 + 66 = 6, so the table shifts by 197; with four
				// seats, right = 390 + 66 = 456, so it shifts by -28.
				float right = X(seats.Count - 1) + ColumnWidth / 2f;
				table.anchoredPosition = new Vector2(-(left + right) / 2f, 0f);
			}
			for (int c = 0; c < 4; c++)
			{
				// Columns past the seat count are hidden, along with their tag and cells.
				Seat s = c < seats.Count ? seats[c] : null;
				tags[c].gameObject.SetActive(s != null);
				for (int r = 0; r <= ResetRow; r++)
				{
					cells[r, c].gameObject.SetActive(s != null);
				}
				if (s == null)
				{
					continue;
				}
				Color color = SFQoL.Ui.PlayerColor(s.Player);
				int id = s.Player.playerID;
				if (tags[c].alignment != TextAlignmentOptions.Center)
				{
					tags[c].alignment = TextAlignmentOptions.Center;
				}
				// Player ids 0 to 3 use the fixed tags; any other id shows as P followed by id +
				// 1.
				Texts.Set(tags[c], id >= 0 && id < PlayerTags.Length ? PlayerTags[id] : "P" + (id + 1));
				tags[c].color = color;
				for (int r = 0; r <= ResetRow; r++)
				{
					bool selected = s.Row == r;
					cells[r, c].color = selected ? selColor : boxColor;
					TMP_Text cellText = cellTexts[r, c];
					if (cellText == null)
					{
						continue;
					}
					if (r < ActionRows)
					{
						// A row whose Pending differs from Saved gets an asterisk. While
						// listening, the selected cell shows the buttons held so far, or PRESS
						// before any are held.
						bool changed = !Same(s.Pending[r], s.Saved[r]);
						InputDeviceStyle style = s.Device != null ? s.Device.DeviceStyle : InputDeviceStyle.Unknown;
						Texts.Set(cellText, selected && s.Listening
							? (s.Held.Count > 0 ? PadLayout.Names(s.Held.ToArray(), style) : "PRESS")
							: PadLayout.Names(s.Pending[r], style) + (changed ? "*" : ""));
					}
					Color textColor = selected ? color : boxText;
					if (selected && s.Listening)
					{
						// The listening cell's text alpha pulses between 0.55 and 1.
						textColor.a = 0.55f + 0.45f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 5f));
					}
					cellText.color = textColor;
				}
			}
			// A bottom button takes the colour of the first seat, in seat order, whose cursor is
			// on it.
			for (int i = 0; i < 3; i++)
			{
				Seat on = null;
				foreach (Seat s in seats)
				{
					if (s.Row == BottomRow && s.Bottom == i)
					{
						on = s;
						break;
					}
				}
				bottoms[i].color = on != null ? selColor : boxColor;
				if (bottomTexts[i] != null)
				{
					bottomTexts[i].color = on != null ? SFQoL.Ui.PlayerColor(on.Player) : boxText;
				}
			}
		}

		/// <summary>
		/// Order matters, so {A, B} and {B, A} count as different.
		/// </summary>
		private static bool Same(InputControlType[] a, InputControlType[] b)
		{
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With save, each seat's Pending is stored under its player id and all are applied
		/// together; in both cases the pause menu is restored.
		/// </summary>
		private static void Leave(bool save)
		{
			if (save)
			{
				foreach (Seat s in seats)
				{
					PadLayout.Put(s.Player.playerID, s.Pending);
				}
				PadLayout.ApplyAll();
				Plugin.Log.LogInfo("Controller layouts saved.");
			}
			pm.BackToPause();
		}

		private static int Dir(InputDevice d, bool vertical)
		{
			// The stick too, not only the d-pad.
			float value = vertical ? d.DPad.Y + d.LeftStick.Y : d.DPad.X + d.LeftStick.X;
			// The d-pad and stick are summed before the 0.5 threshold: d-pad 0 with stick 0.6
			// gives 1, but d-pad 1 with stick -0.6 gives 0.4, which is 0.
			return value > 0.5f ? 1 : value < -0.5f ? -1 : 0;
		}

		/// <summary>
		/// Indexed by player id in Draw.
		/// </summary>
		private static readonly string[] PlayerTags = { "P1", "P2", "P3", "P4" };
	}
}
