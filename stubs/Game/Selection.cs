// Stand-in for Stick Fight's weapon and map screens (not the game's code): category rows of toggles, the weapon drop bag and the saved map choices.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Marks a weapon row; the object's name is its category. Holds each weapon's index and rarity, in Grid order.
public class WeaponCategoryTAG : MonoBehaviour
{
    public byte[] weaponIndices;
    public byte[] rarities;
}

public class WeaponSelectionHandler : MonoBehaviour
{
    [System.Serializable]
    public class SingleWeaponUI
    {
        public string WeaponName;
        public string Category;
        public byte WeaponIndex;
        public byte Rarity;
        public Toggle WeaponToggle;
        public Toggle CategoryToggle;
    }

    private List<SingleWeaponUI> m_Weapons = new List<SingleWeaponUI>();
    private List<byte> m_WeaponRaritiesArray = new List<byte>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_Weapons.Clear();
        foreach (WeaponCategoryTAG tag in GetComponentsInChildren<WeaponCategoryTAG>(true))
        {
            Transform toggle = tag.transform.Find("Toggle"), grid = tag.transform.Find("Grid");
            if (toggle == null || grid == null) continue;
            Toggle category = toggle.GetComponent<Toggle>();
            category.onValueChanged.AddListener(Changed);
            for (int i = 0; i < grid.childCount; i++)
            {
                Toggle t = grid.GetChild(i).GetComponent<Toggle>();
                if (t == null) continue;
                TextMeshProUGUI label = t.GetComponentInChildren<TextMeshProUGUI>(true);
                m_Weapons.Add(new SingleWeaponUI
                {
                    WeaponName = label != null ? label.text : t.name,
                    Category = tag.name,
                    WeaponIndex = tag.weaponIndices != null && i < tag.weaponIndices.Length ? tag.weaponIndices[i] : (byte)0,
                    Rarity = tag.rarities != null && i < tag.rarities.Length ? tag.rarities[i] : (byte)1,
                    WeaponToggle = t,
                    CategoryToggle = category
                });
                t.onValueChanged.AddListener(Changed);
            }
        }
        GenerateWeaponRarityArray();
    }

    private void Changed(bool on)
    {
        GenerateWeaponRarityArray();
    }

    // The drop bag: each weapon that is on, in a category that is on, once per rarity ticket.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateWeaponRarityArray()
    {
        m_WeaponRaritiesArray.Clear();
        foreach (SingleWeaponUI w in m_Weapons)
        {
            if (!w.WeaponToggle.isOn || !w.CategoryToggle.isOn) continue;
            for (int i = 0; i < w.Rarity; i++) m_WeaponRaritiesArray.Add(w.WeaponIndex);
        }
    }
}

// The map screen: category toggles above a grid of maps shown eight a page.
public class MapSelectionHandler : MonoBehaviour
{
    [System.Serializable]
    public class SingleMapUI
    {
        public string MapName;
        public string MapIndex;
        public bool IsLocallyActive;
        public string CategoryName;
        public Toggle MapToggle;
    }

    [System.Serializable]
    public class MapCategoryUI
    {
        public string CategoryName;
        public bool IsActive;
        public Toggle CategoryToggle;
        public List<SingleMapUI> CategoryMaps = new List<SingleMapUI>();
    }

    public const int MapsPerPage = 8;
    public int[] mapCounts;          // how many of Grid's maps (in order) each category holds
    public int Page;
    public static string Saved = ""; // host-readable: what UpdateSavedData last wrote
    public static int SaveCount;
    private List<MapCategoryUI> m_Categories = new List<MapCategoryUI>();
    private Transform grid;
    private CodeStateAnimation anim;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        anim = GetComponent<CodeStateAnimation>();
        Transform cats = transform.Find("Categories");
        grid = transform.Find("Grid");
        m_Categories.Clear();
        int m = 0;
        for (int c = 0; cats != null && grid != null && c < cats.childCount; c++)
        {
            Toggle t = cats.GetChild(c).GetComponent<Toggle>();
            MapCategoryUI cat = new MapCategoryUI { CategoryName = Label(t), IsActive = t.isOn, CategoryToggle = t };
            int count = mapCounts != null && c < mapCounts.Length ? mapCounts[c] : 0;
            for (int i = 0; i < count && m < grid.childCount; i++, m++)
            {
                Toggle mt = grid.GetChild(m).GetComponent<Toggle>();
                SingleMapUI map = new SingleMapUI { MapName = Label(mt), MapIndex = mt.name, IsLocallyActive = mt.isOn, CategoryName = cat.CategoryName, MapToggle = mt };
                mt.onValueChanged.AddListener(on => { map.IsLocallyActive = on; UpdateSavedData(); });
                cat.CategoryMaps.Add(map);
            }
            t.onValueChanged.AddListener(on => { cat.IsActive = on; UpdateSavedData(); });
            m_Categories.Add(cat);
        }
        ShowPage();
    }

    private void Update()
    {
        if (PauseManager.isPaused && anim != null && !anim.state1) ListenForControllerInput();
    }

    // LB/RB turn the pages.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ListenForControllerInput()
    {
        int turn = 0;
        foreach (InputDevice d in InputManager.Devices)
        {
            if (d.LeftBumper.WasPressed) turn--;
            if (d.RightBumper.WasPressed) turn++;
        }
        if (turn == 0) return;
        Page = Mathf.Clamp(Page + turn, 0, Pages - 1);
        ShowPage();
    }

    public int Pages { get { return grid == null ? 1 : Mathf.Max(1, (grid.childCount + MapsPerPage - 1) / MapsPerPage); } }

    private void ShowPage()
    {
        if (grid == null) return;
        for (int i = 0; i < grid.childCount; i++) grid.GetChild(i).gameObject.SetActive(i / MapsPerPage == Page);
    }

    // Writes down which categories and maps are on ("Category:1" ... "|index:0" ...).
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSavedData()
    {
        StringBuilder sb = new StringBuilder();
        foreach (MapCategoryUI c in m_Categories) sb.Append(c.CategoryName).Append(':').Append(c.IsActive ? 1 : 0).Append(';');
        sb.Append('|');
        foreach (MapCategoryUI c in m_Categories)
            foreach (SingleMapUI m in c.CategoryMaps) sb.Append(m.MapIndex).Append(':').Append(m.IsLocallyActive ? 1 : 0).Append(';');
        Saved = sb.ToString();
        SaveCount++;
    }

    private static string Label(Toggle t)
    {
        TextMeshProUGUI label = t.GetComponentInChildren<TextMeshProUGUI>(true);
        return label != null ? label.text : t.name;
    }
}
