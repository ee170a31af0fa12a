using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//  Book cover on the main screen: press animation and opening of the book

public class PressBookAnim : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

	public RectTransform UpdatesWeeklyBlockTF;
	public RectTransform FinishMarkBlockTF;
	public RectTransform LockVIPBlockTF;
	public RectTransform LockRegularBlockTF;
	public RectTransform NewBlockTF;

	public Text ProgressLabel;
	public Text NewLabel;
	public Text UpdWeeklyLabel;

	public Image CoverImg;
	public Image BorderImg;

	Action _handler_for_open = null;

	float ReleasedTimer;

	public void SetOpenHandler(Action _act) {
		_handler_for_open = _act;
	}

	public void OnPointerDown(PointerEventData eventData) {
		transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
	}

	public void OnPointerUp(PointerEventData eventData) {
		ReleasedTimer = 0.15f;
		transform.localScale = new Vector3(1.03f, 1.03f, 1.03f);
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (_handler_for_open != null) _handler_for_open.Invoke();
	}

	private void OnEnable() {
		if (transform != null)
			transform.localScale = Vector3.one;
	}

	void Update () {
		if (ReleasedTimer > 0) {
			ReleasedTimer -= Time.deltaTime;
			if (ReleasedTimer <= 0) {
				transform.localScale = Vector3.one;
			}
		}
	}
}
