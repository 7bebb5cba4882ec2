namespace MenuOverhaul
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    // Passes move events on this slot to the page that owns it.
    internal class SlotInput : MonoBehaviour, IMoveHandler
    {
        public ModPage Page;

        public void OnMove(AxisEventData e)
        {
            // Without a page, move events are dropped.
            if (Page != null) Page.Move(e.moveDir);
        }
    }
}
