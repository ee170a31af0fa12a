/*
 * Forwards pointer down, up and click to the scene's MainDynamicSlider, and also stops an
 * enclosing ScrollRect from scrolling while the finger is on the slider. OnPointerDown walks up
 * from this transform looking for an enabled ScrollRect and disables it. OnPointerUp or
 * OnPointerExit re-enables it, ends its drag and clears the reference, so the restore runs only
 * once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AssignDynamicSliderEvents2 : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private MainDynamicSlider SliderC;
    MainDynamicSlider GetSliderC()
    {
        if (SliderC == null)
        {
            SliderC = FindObjectOfType<MainDynamicSlider>();
        }
        return SliderC;
    }

    [SerializeField] private ScrollRect    m_parentScrollRect    = null;

    public void OnPointerDown(PointerEventData eventData)
    {
        Transform t = transform;
        do
        {
            m_parentScrollRect = t.GetComponent<ScrollRect>();
            if (null != m_parentScrollRect && m_parentScrollRect && m_parentScrollRect.enabled)
                break;
            t = t.parent;
        } while (null != t && t && null != t.parent && t.parent);
        if (null != m_parentScrollRect && m_parentScrollRect)
            m_parentScrollRect.enabled = false;
        GetSliderC().FingerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        GetSliderC().FingerUp();
        // Calling OnPointerExit here restores the ScrollRect even when the finger lifts inside
        // this element, where no exit event arrives.
        OnPointerExit(eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GetSliderC().FingerClick();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (null != m_parentScrollRect && m_parentScrollRect)
        {
            m_parentScrollRect.enabled = true;
            // The ScrollRect is sent this pointer's event data so that it ends any drag state it
            // holds once it is enabled again.
            m_parentScrollRect.OnEndDrag(eventData);
            m_parentScrollRect = null;
        }
    }
}
