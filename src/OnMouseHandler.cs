/*
 * Enlarges the element by 10% and shows MouseHoverPanel while the pointer hovers; leaving,
 * pressing or releasing restores its scale and hides the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class OnMouseHandler : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler, IPointerDownHandler,IPointerUpHandler
{
    public GameObject MouseHoverPanel;


    public void OnPointerEnter(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1.1f;
        // MouseHoverPanel must be assigned, or every handler here throws.
        MouseHoverPanel.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;
        MouseHoverPanel.SetActive(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;
        MouseHoverPanel.SetActive(false);

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;
        MouseHoverPanel.SetActive(false);
    }
}
