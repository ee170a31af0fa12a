/*
 * Pulses an object's scale without end: an eased grow to 15% above its start size over half a
 * second, then a linear shrink back over the next half second.
 */
using UnityEngine;
using UnityEngine.UI;

public class BounceButtonAnim : MonoBehaviour
{
    float Timer;

    bool Dir;

    Vector3 StartLS;

    void Start()
    {
        Dir = true;
        StartLS = transform.localScale;
    }

    void Update()
    {
        Timer += Time.deltaTime * 2f;
        if(Timer > 1f)
        {
            Dir = !Dir;
            Timer = 0f;
        }
        transform.localScale = StartLS * (1f + (0.15f) * (Dir ? Easings.CubicEaseIn(Timer) : (1f - Timer)));
    }

    /// <summary>
    /// Falls back to unit scale if called before Start has stored the starting scale.
    /// </summary>
    public void ReturnToStartLS()
    {
        if (StartLS == Vector3.zero) StartLS = Vector3.one;
        transform.localScale = StartLS;
    }
}
