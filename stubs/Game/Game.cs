// Stand-in for Stick Fight's lobby scene (not the game's code): Game.Start() loads it - cameras, the pause menu canvas and its pages, players, match state and the character prefab.
using System.Collections.Generic;
using System.Reflection;
using InControl;
using LevelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static class Game
{
    public const int MenuLayer = 8;
    private static readonly Color Plate = new Color(0.169f, 0.169f, 0.169f), Panel = new Color(0.11f, 0.11f, 0.11f, 0.96f);
    private static readonly Color Label = new Color(0.8f, 0.8f, 0.8f), Grey = new Color(0.6f, 0.6f, 0.6f);
    private static TMP_FontAsset font;
    private static Sprite box;

    // Loads the lobby and runs its first frame.
    public static void Start()
    {
        Engine.LoadScene(Build);
        Engine.Frame();
    }

    private static void Build()
    {
        // A fresh lobby: nothing paused, no fight, offline.
        MatchmakingHandler.IsNetworkMatch = PauseManager.isPaused = PauseManager.usedKeyboard = GameManager.inFight = false;
        GameManager.stillInMenu = true;
        GameManager.FightsEnded = MapSelectionHandler.SaveCount = 0;
        TimeHandler.pauseTime = 0f;
        MapSelectionHandler.Saved = "";
        font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = "Anton SDF";
        box = Sprite.Create(new Texture2D(16, 16), new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f), 16f);
        box.name = "box";

        GameObject es = new GameObject("EventSystem");
        es.AddComponent<EventSystem>();
        es.AddComponent<InControlInputModule>();

        PostProcessingProfile standard = Profile("Standard", 0.6f, 0.3f, 0.1f, 1f, false);
        PostProcessingProfile blur = Profile("Blur", 0.6f, 0.45f, 0.6f, 0.5f, true);
        PostProcessingProfile menu = Profile("Menu", 0.9f, 0.25f, 0.2f, 1f, false);
        PostProcessingBehaviour post = MakeCamera("Main Camera", ~(1 << MenuLayer), standard);
        post.gameObject.tag = "MainCamera";
        Camera pauseCam = MakeCamera("Camera_Pause", 1 << MenuLayer, menu).GetComponent<Camera>();
        pauseCam.depth = 10f;

        new GameObject("ResourcesManager").AddComponent<ResourcesManager>().CharacterObject = Prefabs();

        GameObject handler = new GameObject("ControllerHandler");
        for (int i = 0; i < 4; i++) Child(handler.transform, "Player" + (i + 1)).gameObject.SetActive(false);
        ControllerHandler ch = handler.AddComponent<ControllerHandler>();
        Color[] swatches = { new Color(1f, 0.85f, 0.25f), new Color(0.3f, 0.55f, 1f), new Color(1f, 0.3f, 0.3f), new Color(0.35f, 0.9f, 0.35f) };
        ch.colors = new Material[4];
        for (int i = 0; i < 4; i++) ch.colors[i] = new Material(Shader.Find("Sprites/Default")) { name = "Player" + (i + 1), color = swatches[i] };

        GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
        GameObject ui = new GameObject("GameUI", typeof(RectTransform));
        ui.AddComponent<Canvas>();
        gm.winText = Text(ui.transform, "WinText", "", 120f, Color.white, 0f, 250f, 1400f, 200f);

        new GameObject("MatchmakingHandler").AddComponent<MatchmakingHandler>();
        new GameObject("TreadMill").AddComponent<TreadMill>().transform.position = new Vector3(0f, -4f, 0f);

        PauseMenu(standard, blur, post, pauseCam);
    }

    private static void PauseMenu(PostProcessingProfile standard, PostProcessingProfile blur, PostProcessingBehaviour post, Camera cam)
    {
        GameObject root = new GameObject("PauseMenu", typeof(RectTransform)) { layer = MenuLayer };
        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = cam;
        root.AddComponent<GraphicRaycaster>();
        PauseManager pm = root.AddComponent<PauseManager>();
        pm.standard = standard;
        pm.blur = blur;
        Set(pm, "post", post);
        RectTransform menu = Fill(root.transform, "Menu");
        menu.gameObject.AddComponent<OrigoMeBro>();

        // The side panel: a column of buttons 40 apart.
        RectTransform mask = Rect(menu, "Mask", 0f, -60f, 420f, 300f);
        Img(mask, Panel);
        pm.pauseAnim = Anim(mask, -1100f);
        RectTransform buttons = Fill(mask, "Buttons");
        pm.pauseMenu = buttons.gameObject;
        string[] names = { "Options", "GameSettings", "Keybindings", "Editor", "EditorConfirmation", "Restart", "Quit" };
        string[] labels = { "OPTIONS", "GAME SETTINGS", "KEYBINDINGS", "LEVEL EDITOR", "ARE YOU SURE?", "RESTART", "QUIT GAME" };
        string[] calls = { "Options", "GameSettings", "Keybindings", "Editor", "EditorConfirm", "Restart", "Quit" };
        List<Selectable[]> column = new List<Selectable[]>();
        Button editor = null, confirm = null;
        float y = 100f;
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == "EditorConfirmation") y += 40f;   // in the Editor button's place
            Button b = MakeButton(buttons, names[i], labels[i], 0f, y, 380f, 36f, pm, calls[i], Plate, Label);
            // Each label shrinks to fit its box on its own.
            TMP_Text l = b.GetComponentInChildren<TMP_Text>();
            l.enableAutoSizing = true;
            l.fontSizeMax = l.fontSize;
            l.rectTransform.sizeDelta = new Vector2(150f, 36f);
            y -= 40f;
            if (names[i] == "Editor") editor = b;
            if (names[i] == "EditorConfirmation") confirm = b;
            else column.Add(new Selectable[] { b });
        }
        Grid2D(column, null);
        confirm.navigation = editor.navigation;
        confirm.gameObject.SetActive(false);

        // OPTIONS
        RectTransform opts = Page(menu, "OptionsMask", "Options", "OPTIONS", out CodeStateAnimation optionsAnim, out RectTransform grid);
        pm.optionsAnim = optionsAnim;
        pm.optionsMenu = opts.gameObject;
        string[] percent = new string[11];
        for (int i = 0; i <= 10; i++) percent[i] = (i * 10).ToString();
        OptionsButton shake = OptionRow(grid, "Shake", "SCREEN SHAKE", 220f, new[] { "OFF", "LOW", "MEDIUM", "HIGH" }, 2, null, null);
        OptionsButton aa = OptionRow(grid, "AA", "ANTI ALIASING", 160f, new[] { "OFF", "2X", "4X", "8X" }, 2, null, null);
        OptionsButton volume = OptionRow(grid, "Volume", "VOLUME", 100f, percent, 10, null, null);
        Rect(grid, "Spacing (1)", 0f, 50f, 800f, 40f);
        Button back = BackRow(grid, 0f, pm, "BackToPause");
        shake.gameObject.AddComponent<SelectMe>();
        RectTransform arrows = Rect(opts.Find("Options"), "Arrows", 200f, 200f, 440f, 60f);
        Selectable left = Arrow(arrows, "Left", -190f, false), right = Arrow(arrows, "Right", 190f, true);
        Grid2D(Rows(Sel(shake), Sel(aa), Sel(volume), back), null);
        foreach (OptionsButton b in new[] { shake, aa, volume }) Sides(Sel(b), left, right);

        // GAME SETTINGS
        RectTransform settings = Page(menu, "GameSettingsMask", "Options", "GAME SETTINGS", out CodeStateAnimation settingsAnim, out RectTransform sgrid);
        pm.gameSettingsAnim = settingsAnim;
        pm.gameOptionsMenu = settings.gameObject;
        OptionsButton maps = OptionRow(sgrid, "Maps", "MAPS", 220f, new[] { "SELECT" }, 0, pm, "OpenMapSelect");
        OptionsButton weapons = OptionRow(sgrid, "Weapons", "WEAPONS", 160f, new[] { "SELECT" }, 0, pm, "OpenWeaponSelect");
        Button sback = BackRow(sgrid, 60f, pm, "BackToPause");
        maps.gameObject.AddComponent<SelectMe>();
        Grid2D(Rows(Sel(maps), Sel(weapons), sback), null);

        KeybindingsPage(menu, pm);
        Set(pm, "mapAnim", MapScreen(menu, pm));
        Set(pm, "weaponAnim", WeaponScreen(menu, pm));
    }

    private static void KeybindingsPage(RectTransform menu, PauseManager pm)
    {
        RectTransform page = Rect(menu, "KeybindingsMask", 0f, 0f, 1000f, 800f);
        Img(page, Panel);
        pm.keybindingAnim = Anim(page, -1200f);
        pm.keybindingMenu = page.gameObject;
        KeybindingButtonHandler handler = page.gameObject.AddComponent<KeybindingButtonHandler>();
        Title(page, "KEYBINDINGS");
        RectTransform hud = Rect(page, "KeybindHud", 0f, -20f, 900f, 700f);
        handler.KeybindHud = hud.gameObject;
        string[] actions = { "UP", "DOWN", "LEFT", "RIGHT", "JUMP", "ATTACK", "BLOCK", "THROW" };
        KeyCode[] keys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Space, KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Q };
        KeyCode[] alts = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.RightControl, KeyCode.J, KeyCode.K, KeyCode.L };
        List<Selectable[]> rows = new List<Selectable[]>();
        float y = 300f;
        for (int i = 0; i < actions.Length; i++, y -= 55f)
        {
            RectTransform row = Rect(hud, actions[i], 0f, y, 800f, 50f);
            Text(row, "Text (1)", actions[i], 40f, Label, -250f, 0f, 300f, 50f, TextAlignmentOptions.Left);
            rows.Add(new Selectable[] { KeyButton(row, actions[i], false, 60f, keys[i]), KeyButton(row, actions[i], true, 300f, alts[i]) });
        }
        rows[0][0].gameObject.AddComponent<SelectMe>();
        Rect(hud, "Spacing (1)", 0f, y, 800f, 40f);
        RectTransform backRow = Rect(hud, "Back", 0f, y - 55f, 800f, 50f);
        Button reset = MakeButton(backRow, "Reset", "RESET", -150f, 0f, 260f, 46f, handler, "ResetBindings", Plate, Label);
        Button back = MakeButton(backRow, "Button", "BACK", 150f, 0f, 260f, 46f, pm, "BackToPause", Plate, Label);
        rows.Add(new Selectable[] { reset, back });
        Grid2D(rows, null);
        RectTransform arrows = Rect(page, "Arrows", 0f, 280f, 700f, 60f);
        Arrow(arrows, "Left", -330f, false);
        Arrow(arrows, "Right", 330f, true);
    }

    private static Selectable KeyButton(RectTransform row, string action, bool alt, float x, KeyCode key)
    {
        Button b = MakeButton(row, "KeybindingButton" + action + (alt ? "_ALT" : ""), key.ToString().ToUpperInvariant(), x, 0f, 220f, 44f, null, null, Color.white, Plate);
        KeybindingText text = b.gameObject.AddComponent<KeybindingText>();
        text.Action = action;
        text.Alt = alt;
        text.Key = text.DefaultKey = key;
        b.onClick.AddPersistentListener(text, "Click");
        return b;
    }

    // Category toggles over a grid of maps, eight a page; the LB/RB hints beside it.
    private static CodeStateAnimation MapScreen(RectTransform menu, PauseManager pm)
    {
        RectTransform screen = Rect(menu, "MapSelection", 0f, 0f, 1920f, 1080f);
        Img(screen, Panel);
        CodeStateAnimation anim = Anim(screen, -1200f);
        MapSelectionHandler handler = screen.gameObject.AddComponent<MapSelectionHandler>();
        Text(screen, "Text", "MAPS", 64f, Color.white, 0f, 470f, 800f, 90f);
        string[] categories = { "Stick Fight", "Landfall", "Workshop" };
        handler.mapCounts = new[] { 10, 6, 4 };
        RectTransform cats = Rect(screen, "Categories", 0f, 370f, 1500f, 80f);
        Selectable[] catRow = new Selectable[categories.Length];
        for (int c = 0; c < categories.Length; c++) catRow[c] = MakeToggle(cats, categories[c], categories[c].ToUpperInvariant(), -500f + c * 500f, 0f, 440f, 64f);
        RectTransform grid = Rect(screen, "Grid", 0f, 0f, 1600f, 560f);
        List<Selectable> all = new List<Selectable>();
        for (int c = 0, n = 0; c < categories.Length; c++)
            for (int i = 0; i < handler.mapCounts[c]; i++, n++)
                all.Add(MakeToggle(grid, n.ToString(), categories[c] + " " + (i + 1), -600f + (n % 4) * 400f, 130f - (n % 8 / 4) * 260f, 360f, 220f));
        Text(screen, "LB", "LB", 50f, Grey, -880f, 0f, 100f, 60f);
        Text(screen, "RB", "RB", 50f, Grey, 880f, 0f, 100f, 60f);
        Button close = MakeButton(screen, "Button", "BACK", 0f, -440f, 300f, 60f, pm, "CloseMapSelect", Plate, Label);
        for (int p = (all.Count - 1) / 8; p >= 0; p--)
        {
            List<Selectable[]> rows = new List<Selectable[]> { catRow };
            for (int r = 0; r < 2 && p * 8 + r * 4 < all.Count; r++)
                rows.Add(all.GetRange(p * 8 + r * 4, Mathf.Min(4, all.Count - p * 8 - r * 4)).ToArray());
            Grid2D(rows, close);
        }
        return anim;
    }

    // Rows of weapon toggles under their category toggle (WeaponCategoryTAG), with Button and Selector beside them.
    private static CodeStateAnimation WeaponScreen(RectTransform menu, PauseManager pm)
    {
        RectTransform screen = Rect(menu, "WeaponSelection", 0f, 0f, 1920f, 1080f);
        Img(screen, Panel);
        CodeStateAnimation anim = Anim(screen, -1200f);
        screen.gameObject.AddComponent<WeaponSelectionHandler>();
        Text(screen, "Text", "WEAPONS", 64f, Color.white, 0f, 470f, 800f, 90f);
        RectTransform frame = Rect(screen, "Frame", 0f, 0f, 1800f, 900f);
        string[] categories = { "Pistols", "Rifles", "Melee" };
        string[][] weapons = { new[] { "Pistol", "Revolver", "Grenade Launcher", "Snake Pistol" }, new[] { "AK", "Sniper", "Shotgun", "Rocket Launcher" }, new[] { "Sword", "Bat", "Blink Dagger", "Lava Beam" } };
        byte[][] indices = { new byte[] { 0, 1, 3, 24 }, new byte[] { 2, 5, 6, 22 }, new byte[] { 10, 11, 4, 35 } };
        byte[][] rarities = { new byte[] { 4, 3, 2, 1 }, new byte[] { 3, 2, 2, 1 }, new byte[] { 3, 3, 2, 1 } };
        List<Selectable[]> rows = new List<Selectable[]>();
        for (int c = 0; c < categories.Length; c++)
        {
            RectTransform row = Rect(frame, categories[c], 0f, 280f - c * 240f, 1700f, 200f);
            WeaponCategoryTAG tag = row.gameObject.AddComponent<WeaponCategoryTAG>();
            tag.weaponIndices = indices[c];
            tag.rarities = rarities[c];
            List<Selectable> line = new List<Selectable> { MakeToggle(row, "Toggle", categories[c].ToUpperInvariant(), -680f, 0f, 300f, 70f) };
            RectTransform grid = Rect(row, "Grid", 170f, 0f, 1300f, 180f);
            for (int i = 0; i < weapons[c].Length; i++)
                line.Add(MakeToggle(grid, "Weapon " + indices[c][i], weapons[c][i], -480f + i * 320f, 0f, 300f, 120f));
            rows.Add(line.ToArray());
        }
        Button close = MakeButton(frame, "Button", "BACK", 0f, -410f, 300f, 60f, pm, "CloseWeaponSelect", Plate, Label);
        Img(Rect(frame, "Selector", -680f, 280f, 320f, 90f), new Color(1f, 1f, 1f, 0.15f)).raycastTarget = false;
        Grid2D(rows, close);
        return anim;
    }

    // The fighter prefab (inactive, out of the scene's sight): body parts, and one child of Weapons per weapon index.
    private static GameObject Prefabs()
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        holder.hideFlags = HideFlags.HideInHierarchy;
        Transform projectiles = Child(holder.transform, "Projectiles");
        GameObject character = Child(holder.transform, "Character").gameObject;
        character.AddComponent<Controller>();
        character.AddComponent<CharacterInformation>();
        foreach (string part in new[] { "Torso", "Head", "Hip", "ArmLeft", "ArmRight", "HandLeft", "HandRight", "LegLeft", "LegRight", "FootLeft" })
        {
            GameObject p = Child(character.transform, part).gameObject;
            p.AddComponent<Rigidbody>();
            p.AddComponent<BodyPart>().multiplier = part == "Head" ? 2f : 1f;
            if (part == "Head") p.AddComponent<Head>();
            p.AddComponent<SpriteRenderer>().sprite = box;
            p.AddComponent<SetColorWhenDamaged>();
        }

        Transform list = Child(character.transform, "Weapons");
        Transform[] slot = new Transform[41];
        for (int i = 0; i < slot.Length; i++)
        {
            slot[i] = Child(list, "Empty " + i);
            slot[i].gameObject.SetActive(false);
        }
        Weapon Make(int i, string name, bool gun, float cd, int bullets, float recoil)
        {
            slot[i].name = name;
            slot[i].gameObject.AddComponent<SpriteRenderer>().sprite = box;
            Weapon w = slot[i].gameObject.AddComponent<Weapon>();
            w.isGun = gun; w.cd = cd; w.startBullets = bullets; w.recoil = recoil; w.torsoRecoil = recoil / 2f;
            if (gun) w.gameObject.AddComponent<Shoot>();
            return w;
        }
        GameObject Projectile(string name, float damage)
        {
            GameObject p = Child(projectiles, name).gameObject;
            if (damage > 0f) p.AddComponent<ProjectileCollision>().damage = damage;
            return p;
        }

        Make(0, "Pistol", true, 0.15f, 12, 15f).projectile = Projectile("Bullet", 20f);
        Make(1, "Revolver", true, 0.5f, 6, 60f).projectile = Projectile("HeavyBullet", 40f);
        Weapon w = Make(2, "AK", true, 0.1f, 30, 20f);
        w.fullAuto = true; w.projectile = Projectile("RifleBullet", 15f);
        w = Make(3, "Grenade Launcher", true, 1f, 3, 40f);
        w.projectile = Projectile("Grenade", 0f); w.projectile.AddComponent<Explosion>().damage = 25f; w.projectile.AddComponent<BluntCollision>();
        Make(4, "Blink Dagger", false, 0.3f, 0, 0f).gameObject.AddComponent<PunchForce>().damageMultiplier = 1.2f;
        Make(5, "Sniper", true, 1.2f, 5, 200f).projectile = Projectile("SniperBullet", 100f);
        w = Make(6, "Shotgun", true, 0.8f, 8, 150f);
        w.shootAllBullets = true; w.movementMultiplier = 0.85f; w.projectile = Projectile("Pellets", 0f);
        for (int i = 0; i < 5; i++) Child(w.projectile.transform, "Pellet").gameObject.AddComponent<ProjectileCollision>().damage = 12f;
        w = Make(9, "Blower", true, 0f, 9999, 0f);
        w.fullAuto = true; Child(w.transform, "Wind").gameObject.AddComponent<AddForceByTrigger>().force = 30f;
        Make(10, "Sword", false, 0.4f, 0, 0f).gameObject.AddComponent<PunchForce>().damageMultiplier = 2.5f;
        Make(11, "Bat", false, 0.6f, 0, 0f).gameObject.AddComponent<PunchForce>().damageMultiplier = 1.5f;
        w = Make(13, "Bow", true, 0f, 10, 5f);
        w.isCharged = true; w.maxChargeTime = 1.5f; w.projectile = Projectile("Arrow", 35f);
        w = Make(22, "Rocket Launcher", true, 1.5f, 4, 120f);
        w.projectile = Projectile("Rocket", 30f); w.projectile.AddComponent<Explosion>().damage = 40f;
        w = Make(24, "Snake Pistol", true, 0.4f, 6, 10f);
        w.projectile = Projectile("SnakeBullet", 5f); w.projectile.AddComponent<SnakeAI>();
        w = Make(28, "Laser Mine", true, 1f, 3, 0f);
        w.projectile = Projectile("Laser", 0f); Child(w.projectile.transform, "Beam").gameObject.AddComponent<LaserRaycast>().damage = 50f;
        Make(8, "Shield", false, 0f, 0, 0f);
        w = Make(14, "Ball Gun", true, 0.6f, 5, 30f);
        w.projectile = Projectile("Ball", 0f); w.projectile.AddComponent<BluntCollision>();
        Make(27, "Glue Gun", true, 0f, 8, 10f).projectile = Projectile("Glue", 0f);
        w = Make(29, "Beam Sword", false, 0.5f, 0, 0f);
        w.gameObject.AddComponent<PunchForce>().damageMultiplier = 2f; w.gameObject.AddComponent<Shoot>(); w.projectile = Projectile("SwordBeam", 20f);
        // Shots that do their harm through what they leave behind.
        GameObject Leaves(int i, string name)
        {
            Weapon s = Make(i, name, true, 1f, 3, 40f);
            s.projectile = Projectile(name + " Shot", 0f);
            return s.projectile.AddComponent<SpawnObjectOnCollision>().objectToSpawn = Projectile(name + " Spawn", 0f);
        }
        Leaves(21, "Stasis Gun").AddComponent<TriggerDamage>().damagePerSecond = 40f;
        Leaves(23, "Fire Gun").AddComponent<AddFire>();
        Leaves(40, "Spike Gun").AddComponent<ProjectileCollision>().damage = 8f;
        w = Make(35, "Lava Beam", true, 0f, 0, 0f);
        w.isEnergyBased = true; w.secondsOfUse = 4f; Child(w.transform, "Beam").gameObject.AddComponent<TriggerDamage>().damagePerSecond = 60f;
        return character;
    }

    // ---- building blocks ----

    private static PostProcessingProfile Profile(string name, float bloom, float vignette, float aberration, float saturation, bool dof)
    {
        PostProcessingProfile p = ScriptableObject.CreateInstance<PostProcessingProfile>();
        p.name = name;
        BloomModel.Settings b = p.bloom.settings; b.bloom.intensity = bloom; b.bloom.threshold = 1f; p.bloom.settings = b;
        VignetteModel.Settings v = p.vignette.settings; v.intensity = vignette; p.vignette.settings = v;
        ChromaticAberrationModel.Settings ca = p.chromaticAberration.settings; ca.intensity = aberration; p.chromaticAberration.settings = ca;
        ColorGradingModel.Settings g = p.colorGrading.settings; g.basic.postExposure = 0f; g.basic.contrast = 1f; g.basic.saturation = saturation; p.colorGrading.settings = g;
        p.bloom.enabled = p.vignette.enabled = p.chromaticAberration.enabled = p.colorGrading.enabled = true;
        p.depthOfField.enabled = dof;
        return p;
    }

    private static PostProcessingBehaviour MakeCamera(string name, int mask, PostProcessingProfile profile)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<Camera>().cullingMask = mask;
        PostProcessingBehaviour b = go.AddComponent<PostProcessingBehaviour>();
        b.profile = profile;
        return b;
    }

    // A centred page panel with Options/GameObject/Text (title) and Options/Grid.
    private static RectTransform Page(RectTransform menu, string name, string inner, string title, out CodeStateAnimation anim, out RectTransform grid)
    {
        RectTransform page = Rect(menu, name, 0f, 0f, 1000f, 800f);
        Img(page, Panel);
        anim = Anim(page, -1200f);
        RectTransform options = Fill(page, inner);
        Title(options, title);
        grid = Rect(options, "Grid", 0f, -20f, 800f, 560f);
        grid.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 4f;
        return page;
    }

    private static void Title(Transform parent, string title)
    {
        Text(Rect(parent, "GameObject", 0f, 330f, 800f, 90f), "Text", title, 64f, Color.white, 0f, 0f, 800f, 90f);
    }

    // "Text (1)" label + "OptionsButton" (Button, OptionsButton, value text as child 0).
    private static OptionsButton OptionRow(RectTransform grid, string name, string label, float y, string[] values, int index, Object target, string method)
    {
        RectTransform row = Rect(grid, name, 0f, y, 800f, 56f);
        Text(row, "Text (1)", label, 40f, Label, -200f, 0f, 400f, 56f, TextAlignmentOptions.Left);
        Button b = MakeButton(row, "OptionsButton", values[index], 200f, 0f, 300f, 50f, null, null, Plate, Color.white);
        OptionsButton ob = b.gameObject.AddComponent<OptionsButton>();
        ob.values = values;
        Set(ob, "currentIndex", index);
        b.onClick.AddPersistentListener(target != null ? target : ob, target != null ? method : "MoveIndexRight");
        return ob;
    }

    private static Button BackRow(RectTransform grid, float y, PauseManager pm, string method)
    {
        return MakeButton(Rect(grid, "Back", 0f, y, 800f, 56f), "Button", "BACK", 0f, 0f, 300f, 50f, pm, method, Plate, Label);
    }

    private static Selectable Arrow(RectTransform arrows, string name, float x, bool right)
    {
        Button b = MakeButton(arrows, name, right ? ">" : "<", x, 0f, 60f, 60f, null, null, Plate, Color.white);
        ArrowHandler a = b.gameObject.AddComponent<ArrowHandler>();
        a.right = right;
        b.gameObject.AddComponent<CodeAnimation>();
        b.onClick.AddPersistentListener(a, "Click");
        return b;
    }

    // A plate (Image, ColorTint onto itself) with a TMP label as child 0; target.method runs on click.
    private static Button MakeButton(Transform parent, string name, string label, float x, float y, float w, float h, Object target, string method, Color plate, Color text)
    {
        RectTransform rt = Rect(parent, name, x, y, w, h);
        Text(rt, "Text", label, Mathf.Min(36f, h * 0.8f), text, 0f, 0f, w, h);
        Image img = Img(rt, plate);
        Button b = rt.gameObject.AddComponent<Button>();
        b.transition = Selectable.Transition.ColorTint;
        b.targetGraphic = img;
        if (target != null) b.onClick.AddPersistentListener(target, method);
        return b;
    }

    private static Toggle MakeToggle(Transform parent, string name, string label, float x, float y, float w, float h)
    {
        RectTransform rt = Rect(parent, name, x, y, w, h);
        Text(rt, "Label", label, 34f, Color.white, 0f, 0f, w, h);
        Toggle t = rt.gameObject.AddComponent<Toggle>();
        t.targetGraphic = Img(rt, Plate);
        t.isOn = true;
        return t;
    }

    private static TextMeshProUGUI Text(Transform parent, string name, string s, float size, Color color, float x, float y, float w, float h, TextAlignmentOptions align = TextAlignmentOptions.Center)
    {
        TextMeshProUGUI t = Rect(parent, name, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = font;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.raycastTarget = false;
        t.text = s;
        return t;
    }

    private static Image Img(RectTransform rt, Color color)
    {
        Image img = rt.gameObject.AddComponent<Image>();
        img.sprite = box;
        img.color = color;
        return img;
    }

    private static CodeStateAnimation Anim(RectTransform rt, float hiddenOffset)
    {
        CodeStateAnimation a = rt.gameObject.AddComponent<CodeStateAnimation>();
        a.multiplier = a.multiplier2 = hiddenOffset;
        a.state1 = true;
        return a;
    }

    private static RectTransform Rect(Transform parent, string name, float x, float y, float w, float h)
    {
        GameObject go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    private static RectTransform Fill(Transform parent, string name)
    {
        RectTransform rt = Rect(parent, name, 0f, 0f, 0f, 0f);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return rt;
    }

    private static Transform Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    private static Selectable Sel(Component c) { return c.GetComponent<Selectable>(); }

    private static List<Selectable[]> Rows(params Selectable[] column)
    {
        List<Selectable[]> rows = new List<Selectable[]>();
        foreach (Selectable s in column) rows.Add(new[] { s });
        return rows;
    }

    // Explicit navigation over rows: left/right within a row, up/down to the same place in the next row, then below.
    private static void Grid2D(List<Selectable[]> rows, Selectable below)
    {
        for (int r = 0; r < rows.Count; r++)
            for (int i = 0; i < rows[r].Length; i++)
                Nav(rows[r][i], r > 0 ? At(rows[r - 1], i) : null, r < rows.Count - 1 ? At(rows[r + 1], i) : below,
                    i > 0 ? rows[r][i - 1] : null, i < rows[r].Length - 1 ? rows[r][i + 1] : null);
        if (below != null && rows.Count > 0) Nav(below, At(rows[rows.Count - 1], 0), null, null, null);
    }

    private static Selectable At(Selectable[] row, int i) { return row.Length == 0 ? null : row[Mathf.Min(i, row.Length - 1)]; }

    private static void Nav(Selectable s, Selectable up, Selectable down, Selectable left, Selectable right)
    {
        s.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = down, selectOnLeft = left, selectOnRight = right };
    }

    private static void Sides(Selectable s, Selectable left, Selectable right)
    {
        Navigation n = s.navigation;
        n.selectOnLeft = left;
        n.selectOnRight = right;
        s.navigation = n;
    }

    // What the scene file would set on a private serialized field.
    private static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
    }
}
