/*
 * Shows the price of item 0 of the VIP section and tracks what the user does in a
 * WhatUserDidInTheVipPanel record that ShopInfo holds from Open to Close. Open also marks an open
 * shop record as having led here. The subscribe button sends the purchase through the internet
 * check, and Close stores the time spent and drops the record.
 */
using UnityEngine;
using UnityEngine.UI;

//  VIP subscription window: opened from the main screen (slider, account button) or from the end-of-chapter window

public class VIPSubscriptionUIC : MonoBehaviour
{
	public bool					FromSponsorScreen;
	public EVIPWindowReferer	Referer;

	private bool	isOpenedState = false;
	private float	OpeningTime;

	public void Adapt(float _ratio)
	{
		// A ratio above 1 shrinks the window, so 1.25 gives 0.8; any other ratio keeps scale 1.
		float	sc = _ratio > 1f ? 1f / _ratio : 1f;
		transform.Find("Window").localScale = new Vector3(sc, sc, sc);
	}

	public void Open(EVIPWindowReferer _referer)
	{
		Referer = _referer;

		gameObject.SetActive(true);
		isOpenedState = true;
		// Every Open restarts the timer and replaces the tracking record, even on a window that is
		// already open, whereas the shop keeps its record while open.
		OpeningTime = Time.time;

		InAppData	vip_data = ShopInfo.GetPurchaserComp().GetItemData(EShopSection.VIP, 0);
		HelpUI.ChildTxt(transform.Find("Window"), "Price").text = ShopInfo.GetPurchaserComp().GetPriceByID(vip_data.MarketID);

		ShopInfo.UserBehaviourInVIP = new WhatUserDidInTheVipPanel();
		ShopInfo.UserBehaviourInVIP.PlayerIdle = true;
		ShopInfo.UserBehaviourInVIP.Referer = _referer;

		if (ShopInfo.UserBehaviourInShop != null)
			ShopInfo.UserBehaviourInShop.PlayerOpenedVipPanel = true;
	}

	public void SubscribeHandler()
	{
		SoundC.Play(GameSoundE.M_DefaultClick);

		if (ShopInfo.UserBehaviourInVIP != null)
		{
			ShopInfo.UserBehaviourInVIP.PlayerIdle = false;
			ShopInfo.UserBehaviourInVIP.PlayerTriedToAccept = true;
		}

		GameController.instance.ActionThroughCheckingInternet(() => {
			ShopInfo.ActivatePurchaseHandler(EShopSection.VIP, 0, PurchaseSourceEnum.Shop);
		}, true);
	}

	public void Close()
	{
		if (isOpenedState == false)
			return;

		SoundC.Play(GameSoundE.M_CloseOrReturnClick);

		gameObject.SetActive(false);
		isOpenedState = false;
		FromSponsorScreen = false;

		if (ShopInfo.UserBehaviourInVIP != null)
		{
			ShopInfo.UserBehaviourInVIP.Duration = Time.time - OpeningTime;
			ShopInfo.UserBehaviourInVIP = null;
		}
	}

	public bool isOpened()
	{
		return isOpenedState;
	}
}
