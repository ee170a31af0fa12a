/*
 * Forwards pointer down, up and click on this UI element to the scene's MainDynamicSlider, which
 * is found on first use and cached in SliderC; if none exists, each handler throws a
 * NullReferenceException.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AssignDynamicSliderEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    private MainDynamicSlider SliderC;
    MainDynamicSlider GetSliderC() {
        if (SliderC == null)
        {
            SliderC = FindObjectOfType<MainDynamicSlider>();
        }
        return SliderC;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        GetSliderC().FingerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        GetSliderC().FingerUp();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GetSliderC().FingerClick();
    }
}
