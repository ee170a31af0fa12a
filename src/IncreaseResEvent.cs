/*
 * Pairs a UI RectTransform with a float timer, both set at construction.
 */
using UnityEngine;
using UnityEngine.UI;

public class IncreaseResEvent
{
    public RectTransform PlateTF;
    public float Timer;

    public IncreaseResEvent(RectTransform _plate, float _timer)
    {
        PlateTF = _plate;
        Timer = _timer;
    }
}
