/*
 * Moves a UI element by the frame-to-frame change in the world point the pointer's raycast hits.
 * OnBeginDrag finds the enclosing Canvas and the RectTransform before the first move, OnDrag
 * repeats the move, and OnEndDrag clears the stored point so the next drag starts without a jump.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Canvas canvas;
    private RectTransform rectTransform;
    private Vector3 lastDragPosition = Vector3.zero;
    private Vector3 currentDragPosition = Vector3.zero;
    private Vector3 dragDelta = Vector3.zero;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // If no Canvas is above the object, this returns before the RectTransform is cached.
        canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;

        rectTransform = GetComponent<RectTransform>();
        
        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData data)
    {
        SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        currentDragPosition = data.pointerCurrentRaycast.worldPosition;
        // Zero marks the start of a drag, whose first event does not move.
        if (lastDragPosition != Vector3.zero)
        {
            // For example, hits at (1,0,0) then (1.5,0,0) move the element by (0.5,0,0). The first
            // event after a reset leaves the delta at zero.
            dragDelta = (currentDragPosition - lastDragPosition);
        }

        rectTransform.position += dragDelta;

        lastDragPosition = currentDragPosition;
    }

    private void SetDragRotation()
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        lastDragPosition = Vector3.zero;
        dragDelta = Vector3.zero;
    }

    /// <summary>
    /// Checks the object itself first, then each parent up to the root, returning the nearest match
    /// or null.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;

        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        var t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
