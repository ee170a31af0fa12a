/*
 * Rows are copies of a hidden pattern row in the menu's shop scroll view, filled from the
 * Purchaser's item data and store prices; each row's button goes through the internet check to
 * ShopInfo.ActivatePurchaseHandler. Opening from the closed state starts a WhatUserDidInTheShop
 * record in ShopInfo. BuyItem and Update mark that record when the user buys or scrolls, and Close
 * stores the time spent and drops it. Open and Reload rebuild every row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//  Shop screen: the diamonds or the keys section, one item per store product of the section

public class ShopUIController : MonoBehaviour
{
	/// <summary>
	/// True from Open to Close. It gates Reload and Update, and it lets Open switch section while
	/// already open without counting a new opening or restarting the tracking record.
	/// </summary>
	private bool				isOpenedState = false;
	private bool				DiamondsSection;
	private List<GameObject>	GeneratedItems;

	private float				OpeningTime;
	/// <summary>
	/// Content position right after the last build; Update treats any change from it as the user's
	/// first scroll.
	/// </summary>
	private Vector2				ContentStartPosition;

	public void Open(bool _diamonds)
	{
		SoundC.Play(GameSoundE.M_DefaultClick);

		DiamondsSection = _diamonds;
		gameObject.SetActive(true);

		if (isOpenedState == false)
		{
			GameController.instance.DataC.Data.Stats.TotalShopOpeningsCount++;
			ShopInfo.UserBehaviourInShop = new WhatUserDidInTheShop();
			ShopInfo.UserBehaviourInShop.PlayerIdle = true;
			OpeningTime = Time.time;
		}

		isOpenedState = true;

		BuildItems();
	}

	public void Reload()
	{
		if (isOpenedState)
			BuildItems();
	}

	public void Close()
	{
		SoundC.Play(GameSoundE.M_CloseOrReturnClick);

		gameObject.SetActive(false);
		isOpenedState = false;

		if (ShopInfo.UserBehaviourInShop != null)
		{
			ShopInfo.UserBehaviourInShop.Duration = Time.time - OpeningTime;
			ShopInfo.UserBehaviourInShop = null;
		}
	}

	public bool isOpened()
	{
		return isOpenedState;
	}

	private RectTransform GetContent()
	{
		return HelpUI.ChildRTF(GameController.instance.MenuUI.ShopScrollView_RTF.Find("Viewport"), "Content");
	}

	private void BuildItems()
	{
		if (GeneratedItems != null)
			for (int i = 0; i < GeneratedItems.Count; ++i)
				Destroy(GeneratedItems[i]);
		GeneratedItems = new List<GameObject>();

		EShopSection	section = DiamondsSection ? EShopSection.Diamonds : EShopSection.Keys;
		Purchaser		purchaser = ShopInfo.GetPurchaserComp();
		RectTransform	content_rtf = GetContent();
		RectTransform	pattern_rtf = HelpUI.ChildRTF(content_rtf, "ItemPattern");
		float			step = pattern_rtf.sizeDelta.y;

		HelpUI.ChildTxt(transform, "Title").text = LocalizController.instance.GetGeneralDictString(DiamondsSection ? "ShopDiamondsTitle" : "ShopKeysTitle");

		// The pattern is shown only while it is copied, so the copies come out active and the
		// pattern itself stays hidden afterwards.
		pattern_rtf.gameObject.SetActive(true);

		// Ids are read from 0 upward until the purchaser gives null, so a gap in the ids ends the
		// list. Each row sits step*id below the pattern: with rows 200 high, id 2 moves 400 down.
		for (int id = 0; purchaser.GetItemData(section, id) != null; ++id)
		{
			InAppData		data = purchaser.GetItemData(section, id);
			RectTransform	item_rtf = HelpUI.DuplicateTF(pattern_rtf);

			item_rtf.gameObject.name = "Item" + id;
			item_rtf.anchoredPosition -= new Vector2(0, step * id);
			GeneratedItems.Add(item_rtf.gameObject);

			HelpUI.ChildTxt(item_rtf, "Name").text		= LocalizController.instance.GetShopItemName(section, id);
			HelpUI.ChildTxt(item_rtf, "Count").text		= data.NewCount.ToString();
			// A profit of 15 shows "+15%"; 0 or less leaves the label empty.
			HelpUI.ChildTxt(item_rtf, "Profit").text	= data.ProfitPercent > 0 ? "+" + data.ProfitPercent + "%" : string.Empty;
			HelpUI.ChildTxt(item_rtf, "Price").text		= purchaser.GetPriceByID(data.MarketID);
			item_rtf.Find("DiamondIcon").gameObject.SetActive(DiamondsSection);
			item_rtf.Find("KeyIcon").gameObject.SetActive(!DiamondsSection);

			item_rtf.gameObject.GetComponent<ShopItemStates>().SetOpenHandler(() => {
				BuyItem(data);
			});
		}

		pattern_rtf.gameObject.SetActive(false);

		// The content height fits all rows: 4 rows of 200 give 800.
		content_rtf.sizeDelta = new Vector2(content_rtf.sizeDelta.x, step * GeneratedItems.Count);
		ContentStartPosition = content_rtf.anchoredPosition;
	}

	private void BuyItem(InAppData _data)
	{
		SoundC.Play(GameSoundE.M_DefaultClick);

		if (ShopInfo.UserBehaviourInShop != null)
		{
			ShopInfo.UserBehaviourInShop.PlayerIdle = false;
			ShopInfo.UserBehaviourInShop.PlayerTriedToBuyItem = _data.GameType.ToString() + _data.GameID;
		}

		GameController.instance.ActionThroughCheckingInternet(() => {
			ShopInfo.ActivatePurchaseHandler(_data.GameType, _data.GameID, PurchaseSourceEnum.Shop);
		}, true);
	}

	void Update()
	{
		if (isOpenedState && ShopInfo.UserBehaviourInShop != null && !ShopInfo.UserBehaviourInShop.PlayerScrolled)
		{
			if (GetContent().anchoredPosition != ContentStartPosition)
			{
				ShopInfo.UserBehaviourInShop.PlayerScrolled = true;
				ShopInfo.UserBehaviourInShop.PlayerIdle = false;
			}
		}
	}
}
