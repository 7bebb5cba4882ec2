// Stand-in for Stick Fight's small menu behaviours (not the game's code): slide/bump animations, option spinners, their arrows and SelectMe.
using System.Runtime.CompilerServices;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// Slides a panel between its resting height (shown) and resting height + multiplier (hidden).
public class CodeStateAnimation : MonoBehaviour
{
    public bool state1;           // true = hidden
    public float multiplier, multiplier2;
    public float speed = 15f;
    private float baseY;
    private bool placed;

    private void Awake()
    {
        if (placed) return;       // a copy keeps the original's resting height
        placed = true;
        RectTransform rt = transform as RectTransform;
        if (rt != null) baseY = rt.anchoredPosition.y;
    }

    private void Start()
    {
        RectTransform rt = transform as RectTransform;
        if (rt != null && state1) rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, Target);
    }

    private float Target { get { return baseY + (state1 ? multiplier : 0f); } }

    private void Update()
    {
        RectTransform rt = transform as RectTransform;
        if (rt == null) return;
        Vector2 p = rt.anchoredPosition;
        float y = Mathf.Lerp(p.y, Target, Mathf.Min(1f, Time.unscaledDeltaTime * speed));
        if (Mathf.Abs(y - Target) < 0.5f) y = Target;
        if (y != p.y) rt.anchoredPosition = new Vector2(p.x, y);
    }
}

// A one-shot bump (the arrows pulse when they step a value).
public class CodeAnimation : MonoBehaviour
{
    public float size = 0.25f;
    private float t = 1f;

    public void Play() { t = 0f; }

    private void Update()
    {
        if (t >= 1f) return;
        t = Mathf.Min(1f, t + Time.unscaledDeltaTime * 6f);
        float s = 1f + size * Mathf.Sin(t * Mathf.PI);
        transform.localScale = new Vector3(s, s, 1f);
    }
}

public class OrigoMeBro : MonoBehaviour
{
}

// A row's value spinner: steps through values and shows the current one in child 0's text.
public class OptionsButton : MonoBehaviour
{
    public string[] values;
    private int currentIndex;
    private TextMeshProUGUI text;
    public bool Locked;

    private void Awake()
    {
        if (text == null && transform.childCount > 0) text = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Show();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveIndexRight()
    {
        if (values == null || values.Length == 0) return;
        currentIndex = (currentIndex + 1) % values.Length;
        Show();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveIndexLeft()
    {
        if (values == null || values.Length == 0) return;
        currentIndex = (currentIndex + values.Length - 1) % values.Length;
        Show();
    }

    private void Show()
    {
        if (text == null || values == null || values.Length == 0) return;
        currentIndex = Mathf.Clamp(currentIndex, 0, values.Length - 1);
        text.text = values[currentIndex];
    }
}

// Left/right arrow of an options page: keeps the last options button and sits beside it; a click steps it.
public class ArrowHandler : MonoBehaviour
{
    public bool right;
    private OptionsButton lastOptionsButton;
    private CodeAnimation codeAnim;
    private PauseManager pause;

    private void Start()
    {
        codeAnim = GetComponent<CodeAnimation>();
        pause = GetComponentInParent<PauseManager>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        EventSystem es = EventSystem.current;
        GameObject sel = es != null ? es.currentSelectedGameObject : null;
        if (sel == null || sel == gameObject) return;   // a selected arrow just stays selected
        OptionsButton b = sel.GetComponent<OptionsButton>();
        if (b == null) return;
        lastOptionsButton = b;
        // The arrows sit beside the row being edited.
        Transform group = transform.parent;
        if (group != null && group.parent != null && b.transform.IsChildOf(group.parent))
            group.position = new Vector3(group.position.x, b.transform.position.y, group.position.z);
    }

    // A mouse click on the arrow.
    public void Click()
    {
        if (lastOptionsButton == null || lastOptionsButton.Locked) return;
        if (pause != null) pause.sinceTransition = 0f;
        if (right) lastOptionsButton.MoveIndexRight();
        else lastOptionsButton.MoveIndexLeft();
        if (codeAnim != null) codeAnim.Play();
    }
}

// Selects its row when a pad moves while nothing on its (shown) page is selected.
public class SelectMe : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!PauseManager.isPaused) return;
        EventSystem es = EventSystem.current;
        if (es == null || es.currentSelectedGameObject != null) return;
        CodeStateAnimation page = GetComponentInParent<CodeStateAnimation>();
        if (page == null || page.state1) return;
        InputDevice d = InputManager.ActiveDevice;
        if (d == null || d == InputDevice.Null || d.Direction.Vector.magnitude < 0.5f) return;
        es.SetSelectedGameObject(gameObject);
    }
}

// The game's own white-text-on-hover for a button; the mod only looks for it.
public class WhiteTextOnHover : MonoBehaviour { }
