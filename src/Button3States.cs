/*
 * Swaps the Image sprite of a button with its state: pressed on pointer down, released on pointer
 * up, idle again when the button is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Button3States : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public Sprite IdleState;
	public Sprite PressedState;
	public Sprite ReleasedState;

	public void OnPointerDown(PointerEventData eventData)
	{
		SetSprite(PressedState);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		SetSprite(ReleasedState);
	}

	private void OnEnable()
	{
		if (IdleState != null)
			SetSprite(IdleState);
	}

	private void SetSprite(Sprite _sprite)
	{
		gameObject.GetComponent<Image>().sprite = _sprite;
	}
}
