using UnityEngine;
using UnityEngine.UI;

//  Sponsor screen: a full-screen VIP offer; its button opens the VIP window over it

public class SponsorScreenUIC : MonoBehaviour
{
	private bool	isOpenedState = false;

	public void Adapt()
	{
		float	ratio = ((float)Screen.height / (float)Screen.width) / 1.7777778f;
		float	sc = ratio > 1f ? 1f / ratio : 1f;
		transform.Find("Window").localScale = new Vector3(sc, sc, sc);
	}

	public void Open()
	{
		gameObject.SetActive(true);
		isOpenedState = true;
	}

	public void SubscribeHandler()
	{
		GameController.instance.MenuUI.VIPUI.FromSponsorScreen = true;
		GameController.instance.MenuUI.VIPUI.Open(EVIPWindowReferer.MainScreen);
	}

	//  _subscribed: closed by the VIP purchase started from this screen
	public void Close(bool _subscribed)
	{
		if (!_subscribed)
			SoundC.Play(GameSoundE.M_CloseOrReturnClick);

		gameObject.SetActive(false);
		isOpenedState = false;
	}

	public bool isOpened()
	{
		return isOpenedState;
	}
}
