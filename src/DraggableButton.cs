/*
 * Shows a floating copy of this UI element under the pointer while it is being dragged.
 * OnBeginDrag builds an icon under the parent canvas, copying the element's sprite, color and
 * size, OnDrag moves it, and OnEndDrag destroys it, with dragIcon as their shared state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class DraggableButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Canvas parentCanvas;
    private GameObject dragIcon;
    public KeyCode key;
    public int difficultyIndex;

    void Awake()
    {
        // Looked up once here because every drag parents and positions the icon against this
        // canvas.
        parentCanvas = GetComponentInParent<Canvas>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // crear ícono (copia visual del botón)
        dragIcon = new GameObject("DragIcon");
        dragIcon.transform.SetParent(parentCanvas.transform, false);
        // Being the last sibling makes the icon draw over the canvas's other children.
        dragIcon.transform.SetAsLastSibling();

        var baseImg = GetComponent<Image>();
        // Falls back to a child Image when the element has none itself.
        if (baseImg == null) baseImg = GetComponentInChildren<Image>();
        var img = dragIcon.AddComponent<Image>();
        if (baseImg != null) { img.sprite = baseImg.sprite; img.color = baseImg.color; }

        var rt = dragIcon.GetComponent<RectTransform>();
        var src = GetComponent<RectTransform>();
        rt.sizeDelta = src.sizeDelta;

        var cg = dragIcon.AddComponent<CanvasGroup>();
        cg.blocksRaycasts = false; // no bloquear raycasts hacia lo que está debajo

        SetIconPosition(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragIcon != null) SetIconPosition(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (dragIcon != null) Destroy(dragIcon);
    }

    private void SetIconPosition(PointerEventData eventData)
    {
        var rt = dragIcon.GetComponent<RectTransform>();
        Vector3 worldPos;
        // Maps the screen point onto the canvas plane through the press camera; if that fails, the
        // icon keeps its last position.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle((parentCanvas.transform as RectTransform),
            eventData.position, eventData.pressEventCamera, out worldPos))
        {
            rt.position = worldPos;
        }
    }
}
