// Stand-in for UnityEngine.EventSystems (not Unity's code): EventSystem, input module base, event data, UI raycasts, ExecuteEvents.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems;

public interface IEventSystemHandler { }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

public enum MoveDirection { Left, Up, Right, Down, None }

public abstract class UIBehaviour : MonoBehaviour
{
    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void Start() { }
    protected virtual void OnDisable() { }
    protected virtual void OnDestroy() { }
    public virtual bool IsActive() => isActiveAndEnabled;
}

public abstract class AbstractEventData
{
    protected bool m_Used;
    public virtual void Reset() => m_Used = false;
    public virtual void Use() => m_Used = true;
    public virtual bool used => m_Used;
}

public class BaseEventData : AbstractEventData
{
    readonly EventSystem m_EventSystem;
    public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    public BaseInputModule currentInputModule => m_EventSystem.currentInputModule;
    public GameObject selectedObject { get => m_EventSystem.currentSelectedGameObject; set => m_EventSystem.SetSelectedGameObject(value, this); }
}

public class AxisEventData : BaseEventData
{
    public Vector2 moveVector { get; set; }
    public MoveDirection moveDir { get; set; } = MoveDirection.None;
    public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
}

public class PointerEventData : BaseEventData
{
    public enum InputButton { Left, Right, Middle }
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public List<GameObject> hovered = new List<GameObject>();
    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
    public GameObject rawPointerPress { get; set; }
    public RaycastResult pointerCurrentRaycast { get; set; }
    public bool eligibleForClick { get; set; }
    public int pointerId { get; set; } = -1;
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public Vector2 scrollDelta { get; set; }
    public int clickCount { get; set; }
    public float clickTime { get; set; }
    public InputButton button { get; set; }
}

public struct RaycastResult
{
    public GameObject gameObject { get; set; }
    public BaseRaycaster module;
    public float distance, index;
    public int depth, sortingLayer, sortingOrder;
    public Vector3 worldPosition, worldNormal;
    public Vector2 screenPosition;
    public bool isValid => module != null && gameObject != null;
    public void Clear() => this = default;
}

public abstract class BaseRaycaster : UIBehaviour
{
    public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    public abstract Camera eventCamera { get; }
}

[DefaultExecutionOrder(-1000)]
public class EventSystem : UIBehaviour
{
    static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
    public static EventSystem current
    {
        get => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
        set { if (m_EventSystems.Remove(value)) m_EventSystems.Insert(0, value); }
    }

    [SerializeField] GameObject m_FirstSelected;
    [SerializeField] bool m_sendNavigationEvents = true;
    [NonSerialized] GameObject m_CurrentSelected;
    [NonSerialized] BaseInputModule m_CurrentInputModule;
    [NonSerialized] bool m_SelectionGuard;

    public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
    public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
    public GameObject currentSelectedGameObject => m_CurrentSelected;
    public bool alreadySelecting => m_SelectionGuard;
    public BaseInputModule currentInputModule => m_CurrentInputModule != null ? m_CurrentInputModule : Module(false);

    BaseInputModule Module(bool mustActivate)
    {
        foreach (var m in GetComponents<BaseInputModule>())
            if (m.isActiveAndEnabled && m.IsModuleSupported() && (!mustActivate || m.ShouldActivateModule())) return m;
        return null;
    }

    public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
        if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
        m_SelectionGuard = true;
        if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
        m_CurrentSelected = selected;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
        m_SelectionGuard = false;
    }

    // Every raycast-target Graphic under the point, topmost first (higher sortingOrder, then later in hierarchy order).
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
    {
        // Unity asks each enabled raycaster and sorts the hits by camera, sorting layer, sorting
        // order and depth; this stub registers no raycasters and instead walks every scene object,
        // testing graphics directly.
        raycastResults.Clear();
        Collect(eventData.position, null, raycastResults);
    }

    internal static void Collect(Vector2 pos, Canvas only, List<RaycastResult> results)
    {
        var hits = new List<KeyValuePair<Graphic, Canvas>>();
        foreach (var r in Engine.roots.ToArray()) Walk(r, pos, only, hits);
        var order = new List<int>();
        for (int i = 0; i < hits.Count; i++) order.Add(i);
        order.Sort((a, b) => { int c = hits[b].Value.sortingOrder.CompareTo(hits[a].Value.sortingOrder); return c != 0 ? c : b.CompareTo(a); });
        foreach (int i in order)
        {
            var g = hits[i].Key;
            // Here depth is the graphic's place in the walk and distance stays zero, whereas
            // Unity's GraphicRaycaster gives the graphic's render depth and a hit distance.
            results.Add(new RaycastResult
            {
                gameObject = g.gameObject, module = hits[i].Value.GetComponent<GraphicRaycaster>(), depth = i, index = results.Count,
                sortingOrder = hits[i].Value.sortingOrder, screenPosition = pos, worldPosition = new Vector3(pos.x, pos.y, g.transform.position.z),
                worldNormal = Vector3.back
            });
        }
    }

    static void Walk(Transform t, Vector2 pos, Canvas only, List<KeyValuePair<Graphic, Canvas>> hits)
    {
        var go = t.m_GameObject;
        if (!go.activeInHierarchy) return;
        foreach (var c in go.m_Components)
            if (c is Graphic g && g.raycastTarget && g.isActiveAndEnabled)
            {
                var cv = g.canvas;
                var root = cv != null ? cv.rootCanvas : null;
                // A graphic counts here whether or not its canvas has an enabled GraphicRaycaster,
                // so module can be null; in Unity a canvas without one is never hit.
                if (root == null || (only != null && root != only)) continue;
                // The camera is always null, as for a screen-space overlay canvas; Unity's
                // GraphicRaycaster passes the canvas's camera for the other render modes.
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, null) && g.Raycast(pos, null))
                    hits.Add(new KeyValuePair<Graphic, Canvas>(g, root));
            }
        foreach (var ch in t.m_Children.ToArray()) Walk(ch, pos, only, hits);
    }

    /// <summary>
    /// Unity adds a newly enabled system at the end of the list, so the first one enabled stays
    /// current; here the latest one enabled becomes current.
    /// </summary>
    protected override void OnEnable() { base.OnEnable(); m_EventSystems.Insert(0, this); }
    /// <summary>
    /// Unity also deactivates and drops the current input module on disable; this stub keeps it.
    /// </summary>
    protected override void OnDisable() { m_EventSystems.Remove(this); base.OnDisable(); }
    protected override void Start() { base.Start(); if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected); }

    // As Unity: the first module that wants to be active is used; the frame it changes it does not process.
    protected virtual void Update()
    {
        if (current != this) return;
        foreach (var m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) m.UpdateModule();
        var want = Module(true);
        if (want == null && m_CurrentInputModule == null) want = Module(false);
        if (want != null && want != m_CurrentInputModule)
        {
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            m_CurrentInputModule = want;
            want.ActivateModule();
            return;
        }
        if (m_CurrentInputModule != null && m_CurrentInputModule.isActiveAndEnabled) m_CurrentInputModule.Process();
    }
}

[RequireComponent(typeof(EventSystem))]
public abstract class BaseInputModule : UIBehaviour
{
    [NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
    protected EventSystem eventSystem => GetComponent<EventSystem>();

    public abstract void Process();
    public virtual bool IsModuleSupported() => true;
    public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
    public virtual void ActivateModule() { }
    public virtual void DeactivateModule() { }
    public virtual void UpdateModule() { }

    protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        => new AxisEventData(eventSystem) { moveVector = new Vector2(x, y), moveDir = DetermineMoveDirection(x, y, moveDeadZone) };

    protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
    {
        if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
        if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
        return y > 0 ? MoveDirection.Up : MoveDirection.Down;
    }

    protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
    {
        foreach (var r in candidates) if (r.gameObject != null) return r;
        return new RaycastResult();
    }

    protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
    {
        if (g1 == null || g2 == null) return null;
        for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
            for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                if (t1 == t2) return t1.gameObject;
        return null;
    }

    // Unity's enter/exit bookkeeping: exit what the pointer left, enter what it is now over (Selectable sets isPointerInside).
    protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
    {
        if (newEnterTarget == null || currentPointerData.pointerEnter == null)
        {
            foreach (var h in currentPointerData.hovered.ToArray()) ExecuteEvents.Execute(h, currentPointerData, ExecuteEvents.pointerExitHandler);
            currentPointerData.hovered.Clear();
            if (newEnterTarget == null) { currentPointerData.pointerEnter = null; return; }
        }
        if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget) return;
        var commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
        if (currentPointerData.pointerEnter != null)
            for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
            {
                if (commonRoot != null && commonRoot.transform == t) break;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Remove(t.gameObject);
            }
        currentPointerData.pointerEnter = newEnterTarget;
        for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
        {
            ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
            currentPointerData.hovered.Add(t.gameObject);
        }
    }
}

public static class ExecuteEvents
{
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static T ValidateEventData<T>(BaseEventData data) where T : class
        => data as T ?? throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));

    public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
    public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
    public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
    public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
    public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
    public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

    static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
    {
        var l = new List<T>();
        if (go == null || !go.activeInHierarchy) return l;
        foreach (var c in go.m_Components)
            if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) l.Add(h);
        return l;
    }

    // Calls the handler on every active component of target that implements T; exceptions are logged.
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
        var l = Handlers<T>(target);
        foreach (var h in l)
        {
            try { functor(h, eventData); }
            catch (Exception e) { Debug.LogException(e); }
        }
        return l.Count > 0;
    }


    public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

    public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
    {
        if (root == null) return null;
        for (var t = root.transform; t != null; t = t.parent)
            if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
        return null;
    }
}
