/*
 * Marks a transform as a drop target for Draggable. Entering points the placeholder here, and
 * leaving restores it to lastParent only if this area was the current target. Dropping sets
 * lastParent so that OnEndDrag reparents the item here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropArea : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region IDropHandler implementation
    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("OnDrop - " + gameObject.name);
        Draggable d = eventData.pointerDrag.GetComponent<Draggable>();
        if (d != null)
        {
            d.lastParent = this.transform;
        }
    }
    #endregion

    public void OnPointerExit(PointerEventData eventData)
    {
        // pointerDrag is null when the pointer moves without a drag, so plain hovering is ignored.
        Draggable d = eventData.pointerDrag != null ? eventData.pointerDrag.GetComponent<Draggable>() : null;
        if (d != null && d.placeholderParent == this.transform)
        {
            d.placeholderParent = d.lastParent;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Draggable d = eventData.pointerDrag != null ? eventData.pointerDrag.GetComponent<Draggable>() : null;
        if (d != null)
        {
            d.placeholderParent = this.transform;
        }
    }
}
