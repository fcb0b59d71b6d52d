/*
 * Lets a UI item be dragged to reorder it within a layout or to move it to another layout. On drag
 * start, a same-size placeholder takes the item's slot and the item is lifted to its grandparent
 * so it can follow the pointer. While the drag runs, DropArea components update placeholderParent
 * and lastParent, and OnDrag moves the placeholder into the hovered layout. OnEndDrag puts the
 * item under lastParent at the placeholder's index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Transform lastParent = null;
    public Transform placeholderParent = null;
    GameObject placeholder = null;

    #region IBeginDragHandler implementation
    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("OnBeginDrag");
        placeholder = new GameObject();
        // The placeholder keeps the item's slot in its layout, while the dragged item moves to the
        // grandparent during the drag.
        placeholder.transform.SetParent(this.transform.parent);
        LayoutElement le = placeholder.AddComponent<LayoutElement>();
        le.preferredWidth = this.GetComponent<LayoutElement>().preferredWidth;
        le.preferredHeight = this.GetComponent<LayoutElement>().preferredHeight;
        // Zero flexible size keeps the layout from stretching the placeholder beyond the item's
        // preferred size.
        le.flexibleHeight = 0;
        le.flexibleWidth = 0;
        placeholder.transform.SetSiblingIndex(this.transform.GetSiblingIndex());

        lastParent = this.transform.parent;
        placeholderParent = lastParent;
        this.transform.SetParent(this.transform.parent.parent);

        // Without this the dragged item would catch the pointer raycast itself, and the DropArea
        // under it would get no enter or drop events.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
    #endregion

    #region IDragHandler implementation
    public void OnDrag(PointerEventData eventData)
    {
        Debug.Log("OnDrag - " + eventData.position.ToString());
        
        this.transform.position = eventData.position;

        // The placeholder follows the layout under the pointer.
        if (placeholder.transform.parent != placeholderParent)
            placeholder.transform.SetParent(placeholderParent);

        // Defaults to the end of that layout, so an item dragged right of every child goes last.
        int newSiblingIndex = placeholderParent.childCount;

        Debug.Log("OnDrag - new location: " + newSiblingIndex);

        for (int i = 0; i < placeholderParent.childCount; i++)
        {
            if (this.transform.position.x < placeholderParent.GetChild(i).position.x)
            {

                newSiblingIndex = i;

                // The placeholder is itself one of the children, so when it sits before the
                // target, moving it shifts later children down by one. Example: with A,
                // placeholder, B, C and the pointer left of C (i = 3), the index becomes 2,
                // between B and C.
                if (placeholder.transform.GetSiblingIndex() < newSiblingIndex)
                    newSiblingIndex--;

                break;
            }
        }

        placeholder.transform.SetSiblingIndex(newSiblingIndex);
    }
    #endregion

    #region IEndDragHandler implementation
    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("OnEndDrag");
        this.transform.SetParent(lastParent);
        this.transform.SetSiblingIndex(placeholder.transform.GetSiblingIndex());

        GetComponent<CanvasGroup>().blocksRaycasts = true;

        Destroy(placeholder);
    }
    #endregion
}
