/*
 * Press feedback of a button: it shrinks a little on pointer down, grows a little on pointer up and
 * returns to its own size a moment later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonScaleStates : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	Vector3 StartLS;

	float ReleasedTimer;

	void Awake()
	{
		StartLS = transform.localScale;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		transform.localScale = StartLS * 0.97f;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		ReleasedTimer = 0.15f;
		transform.localScale = StartLS * 1.02f;
	}

	void Update()
	{
		if (ReleasedTimer > 0)
		{
			ReleasedTimer -= Time.deltaTime;
			if (ReleasedTimer <= 0)
			{
				transform.localScale = StartLS;
			}
		}
	}
}
