// Stand-in for TextMesh Pro (not its code): text components as data, with deterministic measuring and auto-sizing; nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
    Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
    BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
    BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056,
    MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104,
    CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200
}
[System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

public abstract class TMP_Asset : ScriptableObject { public int hashCode; public Material material; }
public class TMP_FontAsset : TMP_Asset { }

public abstract class TMP_Text : MaskableGraphic
{
    static readonly HashSet<TMP_Text> enabledTexts = new HashSet<TMP_Text>();
    static TMP_Text() { Canvas.willRenderCanvases += () => { foreach (var t in new List<TMP_Text>(enabledTexts)) if (t != null && t.m_enableAutoSizing) t.ForceMeshUpdate(); }; }

    [SerializeField] protected string m_text = "";
    [SerializeField] protected TMP_FontAsset m_fontAsset;
    [SerializeField] protected Material m_sharedMaterial;
    [SerializeField] protected float m_fontSize = 36f, m_fontSizeBase = 36f, m_fontSizeMin = 18f, m_fontSizeMax = 72f;
    [SerializeField] protected bool m_enableAutoSizing, m_enableWordWrapping = true, m_isRichText = true;
    [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
    [SerializeField] protected Vector4 m_margin;
    [SerializeField] protected FontStyles m_fontStyle;
    [SerializeField] protected TextOverflowModes m_overflowMode;
    [SerializeField] bool m_isNewTextObject = true;

    public virtual string text { get => m_text; set => m_text = value; }
    public void SetText(string value) => text = value;
    public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    public virtual Material fontSharedMaterial { get => m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset != null ? m_fontAsset.material : null; set => m_sharedMaterial = value; }
    /// <summary>
    /// This stub returns the shared material itself, whereas TMP's fontMaterial gives the text its
    /// own material instance, so edits made through this property reach every text that shares the
    /// material.
    /// </summary>
    public virtual Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
    // After auto-sizing, fontSize reads the size that was fitted (as TMP does).
    public float fontSize { get => m_fontSize; set { m_fontSize = m_fontSizeBase = value; } }
    public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
    public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
    public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
    public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
    public bool richText { get => m_isRichText; set => m_isRichText = value; }
    public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    public Vector4 margin { get => m_margin; set => m_margin = value; }
    public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
    public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
    public float preferredWidth => GetPreferredValues().x;
    public float preferredHeight => GetPreferredValues().y;

    protected override void Awake()
    {
        base.Awake();
        if (!m_isNewTextObject) return;
        m_isNewTextObject = false;
        var rt = rectTransform;
        if (rt != null && rt.sizeDelta == new Vector2(100f, 100f)) rt.sizeDelta = new Vector2(200f, 50f);
    }
    protected override void OnEnable() { base.OnEnable(); enabledTexts.Add(this); }
    protected override void OnDisable() { enabledTexts.Remove(this); base.OnDisable(); }

    // Lays the text out now; with auto-sizing on, fontSize becomes the largest size in [min, max] that fits the rect.
    public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
    {
        if (!ignoreActiveState && !IsActive()) return;
        if (!m_enableAutoSizing) { m_fontSize = m_fontSizeBase; return; }
        var r = rectTransform.rect;
        float w = r.width - m_margin.x - m_margin.z, h = r.height - m_margin.y - m_margin.w;
        float lo = m_fontSizeMin, hi = m_fontSizeMax;
        if (Fits(hi, w, h)) { m_fontSize = hi; return; }
        if (!Fits(lo, w, h)) { m_fontSize = lo; return; }
        for (int i = 0; i < 20; i++) { float mid = (lo + hi) * 0.5f; if (Fits(mid, w, h)) lo = mid; else hi = mid; }
        float best = Mathf.Round(lo * 100f) / 100f;
        m_fontSize = Fits(best, w, h) ? best : Mathf.Floor(lo * 100f) / 100f;
    }
    bool Fits(float size, float w, float h) { var s = Measure(m_text, size, m_enableWordWrapping ? w : float.PositiveInfinity); return s.x <= w + 0.001f && s.y <= h + 0.001f; }

    public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
    public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
    public Vector2 GetPreferredValues(string text) => Measure(text, SizeForMeasure, float.PositiveInfinity);
    public Vector2 GetPreferredValues(string text, float width, float height) => Measure(text, SizeForMeasure, m_enableWordWrapping ? width : float.PositiveInfinity);
    float SizeForMeasure => m_enableAutoSizing ? m_fontSizeMax : m_fontSize;

    // Deterministic metrics: each visible character is 0.5 em wide, each line 1.2 em tall.
    Vector2 Measure(string s, float size, float wrapWidth)
    {
        if (string.IsNullOrEmpty(s)) return Vector2.zero;
        s = s.Replace("\r", "");
        // Each <br> becomes a line break, then every remaining <...> run is dropped. That includes
        // runs TMP would not recognise as a tag: TMP shows those as visible text, so they would
        // add width there but not here.
        if (m_isRichText) s = Regex.Replace(Regex.Replace(s, "<br>", "\n", RegexOptions.IgnoreCase), @"<[^<>\n]*>", "");
        float ch = size * 0.5f;
        int lines = 0, longest = 0;
        foreach (var line in s.Split('\n'))
        {
            int cur = 0;
            lines++;
            foreach (var word in line.Split(' '))
            {
                int add = cur == 0 ? word.Length : cur + 1 + word.Length;
                if (cur > 0 && add * ch > wrapWidth) { longest = Mathf.Max(longest, cur); lines++; cur = word.Length; }
                else cur = add;
            }
            longest = Mathf.Max(longest, cur);
        }
        return new Vector2(longest * ch, lines * size * 1.2f);
    }
}

public class TextMeshProUGUI : TMP_Text { }
public class TextMeshPro : TMP_Text { }
