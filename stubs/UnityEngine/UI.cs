// Stand-in for Unity UI (not Unity's code): graphics, selectables, buttons, toggles, layout holders; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : UIBehaviour
{
    static Material s_DefaultUI;
    [SerializeField] protected Material m_Material;
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;

    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
    public static Material defaultGraphicMaterial => s_DefaultUI != null ? s_DefaultUI : s_DefaultUI = new Material(Shader.Find("UI/Default"));
    public virtual Material defaultMaterial => defaultGraphicMaterial;
    public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
    public RectTransform rectTransform => transform as RectTransform;
    public Canvas canvas
    {
        get
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Canvas>()) if (c.isActiveAndEnabled) return c;
            return null;
        }
    }

    // As Unity: raycast filters on this object and its parents (CanvasGroup, RectMask2D...) must let the point through.
    public virtual bool Raycast(Vector2 sp, Camera eventCamera)
    {
        if (!isActiveAndEnabled) return false;
        bool ignoreParentGroups = false, go = true;
        for (var t = transform; t != null && go; t = t.parent)
            foreach (var c in t.GetComponents<Component>())
            {
                if (c is Canvas cv && cv.overrideSorting) go = false;
                if (!(c is ICanvasRaycastFilter f) || (c is Behaviour b && !b.enabled)) continue;
                if (c is CanvasGroup g)
                {
                    if (ignoreParentGroups) continue;
                    if (g.ignoreParentGroups) ignoreParentGroups = true;
                }
                if (!f.IsRaycastLocationValid(sp, eventCamera)) return false;
            }
        return true;
    }
}

public abstract class MaskableGraphic : Graphic
{
    [SerializeField] bool m_Maskable = true;
    public bool maskable { get => m_Maskable; set => m_Maskable = value; }
}

public class Image : MaskableGraphic
{
    public enum Type { Simple, Sliced, Tiled, Filled }
    [SerializeField] Sprite m_Sprite;
    [SerializeField] Type m_Type;
    [SerializeField] float m_FillAmount = 1f;
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public Type type { get => m_Type; set => m_Type = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    public bool preserveAspect { get; set; }
    public bool hasBorder => m_Sprite != null && m_Sprite.border.sqrMagnitude > 0f;
}

public class RawImage : MaskableGraphic
{
    [SerializeField] Texture m_Texture;
    public Texture texture { get => m_Texture; set => m_Texture = value; }
}

[Serializable]
public struct Navigation : IEquatable<Navigation>
{
    [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
    [SerializeField] Mode m_Mode;
    [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
    public Mode mode { get => m_Mode; set => m_Mode = value; }
    public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
    public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
    public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
    public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
    public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    public bool Equals(Navigation o) => mode == o.mode && selectOnUp == o.selectOnUp && selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight;
}

[Serializable]
public struct ColorBlock
{
    public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    public float colorMultiplier, fadeDuration;
    public static ColorBlock defaultColorBlock => new ColorBlock
    {
        normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.784f, 0.784f, 0.784f),
        selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
    };
}

public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public enum Transition { None, ColorTint, SpriteSwap, Animation }
    static readonly List<Selectable> s_List = new List<Selectable>();
    public static List<Selectable> allSelectables => s_List;

    [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
    [SerializeField] Transition m_Transition = Transition.ColorTint;
    /// <summary>
    /// Transition and colors are only stored in this stub. Nothing tints or swaps the target
    /// graphic on pointer or selection changes, unlike Unity's Selectable, which applies them on
    /// each state change.
    /// </summary>
    [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
    [SerializeField] bool m_Interactable = true;
    [SerializeField] Graphic m_TargetGraphic;

    public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
    public Transition transition { get => m_Transition; set => m_Transition = value; }
    public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
    public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
    public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
    public bool interactable
    {
        get => m_Interactable;
        set
        {
            m_Interactable = value;
            if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
        }
    }

    // Auto-properties as in Unity; the backing fields are read by reflection.
    [field: NonSerialized] protected bool isPointerInside { get; set; }
    [field: NonSerialized] protected bool isPointerDown { get; set; }
    [field: NonSerialized] protected bool hasSelection { get; set; }

    protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
    protected override void OnEnable()
    {
        base.OnEnable();
        s_List.Add(this);
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
    }
    protected override void OnDisable() { s_List.Remove(this); InstantClearState(); base.OnDisable(); }
    protected virtual void InstantClearState() { isPointerInside = false; isPointerDown = false; hasSelection = false; }

    public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();
    bool GroupsAllowInteraction()
    {
        for (var t = transform; t != null; t = t.parent)
        {
            bool stop = false;
            foreach (var g in t.GetComponents<CanvasGroup>())
            {
                if (g.enabled && !g.interactable) return false;
                if (g.ignoreParentGroups) stop = true;
            }
            if (stop) break;
        }
        return true;
    }

    public virtual void Select()
    {
        if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
    public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
    public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
    public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
    Selectable Find(Selectable link, Navigation.Mode axis, Vector3 dir)
    {
        if (m_Navigation.mode == Navigation.Mode.Explicit) return link;
        return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
    }

    // Unity's automatic navigation: the best-scoring interactable selectable in that direction.
    public Selectable FindSelectable(Vector3 dir)
    {
        dir = dir.normalized;
        var localDir = Quaternion.Inverse(transform.rotation) * dir;
        var pos = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDir));
        float best = float.NegativeInfinity;
        Selectable found = null;
        foreach (var sel in s_List)
        {
            if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
            var r = sel.transform as RectTransform;
            var v = sel.transform.TransformPoint(r != null ? (Vector3)r.rect.center : Vector3.zero) - pos;
            float dot = Vector3.Dot(dir, v);
            if (dot <= 0f) continue;
            float score = dot / v.sqrMagnitude;
            if (score > best) { best = score; found = sel; }
        }
        return found;
    }
    static Vector3 PointOnRectEdge(RectTransform rect, Vector2 dir)
    {
        if (rect == null) return Vector3.zero;
        if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
        var r = rect.rect;
        return r.center + Vector2.Scale(r.size, dir * 0.5f);
    }

    public virtual void OnMove(AxisEventData eventData)
    {
        switch (eventData.moveDir)
        {
            case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
            case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
            case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
            case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
        }
    }
    void Navigate(AxisEventData eventData, Selectable sel) { if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject; }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        isPointerDown = true;
    }
    public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
    public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
    public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
    public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
    public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
}

public class Button : Selectable, IPointerClickHandler, ISubmitHandler
{
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
    public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
    public virtual void OnSubmit(BaseEventData eventData) => Press();
}

public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
{
    public enum ToggleTransition { None, Fade }
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }
    public ToggleTransition toggleTransition = ToggleTransition.Fade;
    public Graphic graphic;
    public ToggleEvent onValueChanged = new ToggleEvent();
    [SerializeField] bool m_IsOn;
    public bool isOn { get => m_IsOn; set => Set(value, true); }
    public void SetIsOnWithoutNotify(bool value) => Set(value, false);
    void Set(bool value, bool send)
    {
        if (m_IsOn == value) return;
        m_IsOn = value;
        // This stub has no toggle group and never shows, hides or fades graphic. Unity's Toggle
        // also notifies its ToggleGroup and fades graphic in or out when the value changes.
        if (send) onValueChanged.Invoke(m_IsOn);
    }
    void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
    public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
    public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
}

public class LayoutElement : UIBehaviour
{
    public bool ignoreLayout { get; set; }
    public float minWidth { get; set; } = -1f;
    public float minHeight { get; set; } = -1f;
    public float preferredWidth { get; set; } = -1f;
    public float preferredHeight { get; set; } = -1f;
    public float flexibleWidth { get; set; } = -1f;
    public float flexibleHeight { get; set; } = -1f;
}

// Stacks its active children from the top, centred, in sibling order, at their sizeDelta (child size control off);
// laid out before the canvases render, as Unity's layout rebuild.
public class VerticalLayoutGroup : UIBehaviour
{
    static readonly HashSet<VerticalLayoutGroup> groups = new HashSet<VerticalLayoutGroup>();
    static VerticalLayoutGroup() { Canvas.willRenderCanvases += () => { foreach (var g in new List<VerticalLayoutGroup>(groups)) if (g != null) g.SetLayoutVertical(); }; }

    public float spacing { get; set; }

    protected override void OnEnable() { base.OnEnable(); groups.Add(this); }
    protected override void OnDisable() { groups.Remove(this); base.OnDisable(); }

    public void SetLayoutVertical()
    {
        float y = 0f;
        foreach (Transform t in transform)
        {
            var r = t as RectTransform;
            var le = t.GetComponent<LayoutElement>();
            if (r == null || !t.gameObject.activeSelf || (le != null && le.ignoreLayout)) continue;
            var size = r.sizeDelta;
            // Unity's layout group drives the anchors to the top-left corner (0, 1) and honours
            // padding and childAlignment. This stub has neither: it always anchors at the top
            // centre and reruns the layout on every willRenderCanvases, not only when the layout
            // is marked dirty.
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 1f);
            r.anchoredPosition = new Vector2((r.pivot.x - 0.5f) * size.x, -y - (1f - r.pivot.y) * size.y);
            y += size.y + spacing;
        }
    }
}

[RequireComponent(typeof(RectTransform))]
public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
{
    public RectTransform rectTransform => transform as RectTransform;
    public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
}

[RequireComponent(typeof(Canvas))]
public class CanvasScaler : UIBehaviour
{
    public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
    public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
    public ScaleMode uiScaleMode { get; set; }
    public float scaleFactor { get; set; } = 1f;
    public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    public ScreenMatchMode screenMatchMode { get; set; }
    public float matchWidthOrHeight { get; set; }
    public float referencePixelsPerUnit { get; set; } = 100f;

    internal float Scale()
    {
        // ConstantPhysicalSize always gives 1 here, where Unity derives the factor from the screen
        // DPI and the scaler's physical-unit settings.
        if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return uiScaleMode == ScaleMode.ConstantPixelSize ? scaleFactor : 1f;
        float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
        switch (screenMatchMode)
        {
            case ScreenMatchMode.Expand: return Mathf.Min(w, h);
            case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
            default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
        }
    }
}

[RequireComponent(typeof(Canvas))]
public class GraphicRaycaster : BaseRaycaster
{
    Canvas Canvas => GetComponent<Canvas>();
    public override Camera eventCamera => Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : Canvas.worldCamera;
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) => EventSystem.Collect(eventData.position, Canvas.rootCanvas, resultAppendList);
}
