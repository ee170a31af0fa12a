/*
 * Runs the in-app purchase flow. ActivatePurchaseHandler records that a purchase was started and
 * where it came from, then either rewards at once (in the editor or debug mode) or asks the
 * Purchaser component to buy. The store reports back through PurchaseComplete or PurchaseFail, and
 * completions that arrive before SetReadyStateToRecoveringPurchases are queued as closures and
 * replayed later. MakeReward applies the reward by source and shop section, then sends analytics
 * and receipt validation for each platform. The VIP subscription flag lives in saved data and is
 * synced with the Purchaser when it can check.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;

public static class ShopInfo
{
	/// <summary>
	/// Stays false until SetReadyStateToRecoveringPurchases runs; while it is false,
	/// PurchaseComplete queues rewards instead of applying them.
	/// </summary>
	static bool ReadyToRecoveringPurchases;

	public static void Init() {
		GetPurchaserComp().StartInit();
	}

	public static Purchaser GetPurchaserComp() {
		return UnityEngine.Object.FindObjectOfType<Purchaser>();
	}

	/// <summary>
	/// Created on the first deferred completion and set to null after replay, so null means nothing
	/// is pending.
	/// </summary>
	static List<Action> RecoveringPurchasesQueue;

	/// <summary>
	/// The closure captures all four arguments, so a deferred reward later runs with the same data
	/// it arrived with.
	/// </summary>
	public static void PurchaseComplete(InAppData _data, RevenueData _rev_data, string _receipt, bool _unity_valid) {
		
		if (!ReadyToRecoveringPurchases) {
			if (RecoveringPurchasesQueue == null) RecoveringPurchasesQueue = new List<Action>();
			RecoveringPurchasesQueue.Add (() => {
				MakeReward(_data, _rev_data, _receipt, _unity_valid);
			});
			Debug.Log ("recovering purchases queue updated");
		}
		else {
			Debug.Log("PurchaseComplete");
			MakeReward(_data, _rev_data, _receipt, _unity_valid);
		}
	}

	/// <summary>
	/// The flag is set before replay, so completions that arrive afterwards are rewarded directly.
	/// Queued rewards run in arrival order and null entries are skipped.
	/// </summary>
	public static void SetReadyStateToRecoveringPurchases() {
		ReadyToRecoveringPurchases = true;
		if (RecoveringPurchasesQueue != null) {
			for(int i = 0; i < RecoveringPurchasesQueue.Count; i++) {
				if (RecoveringPurchasesQueue[i] != null) {
					RecoveringPurchasesQueue[i].Invoke();
				}
			}
		}
		RecoveringPurchasesQueue = null;
	}

	/// <summary>
	/// Set by ActivatePurchaseHandler and cleared at the end of MakeReward or PurchaseFail; if it
	/// is false when MakeReward runs, the call is treated as a recovered purchase.
	/// </summary>
	static bool PurchaseWasStarted;
	/// <summary>
	/// Never reset, so it keeps the source of the last started purchase.
	/// </summary>
	static PurchaseSourceEnum PurchaseSource;

	/// <summary>
	/// The default receipt and validity values are what the editor and debug path passes, with an
	/// empty RevenueData.
	/// </summary>
	public static void MakeReward(InAppData _data, RevenueData _rev_data, string _receipt = "", bool _unity_valid = false) {

		GameController.instance.MenuUI.VisibleLightLoading (false);
		GameController _gc = GameController.instance;
		MenuUIController _uic = _gc.MenuUI;

		// The reward is wrapped in an action so it can run now, or be skipped for recovered
		// offers.
		Action _act = () => {
			switch(PurchaseSource) {
				// For this source the book UI applies the result itself, given whether the item is
				// diamonds and its count; no currency is changed here.
				case PurchaseSourceEnum.PremiumChoiceOrEndChapterWindow:
					_gc.BookC.GetBookUIC().SuccessPurchaseHandler(_data.GameType == EShopSection.Diamonds, _data.NewCount);
					break;
				case PurchaseSourceEnum.BookOfferWindow: 
					_gc.BOffersC.SuccessPurchaseHandler();
					break;
				// Keys call ChangeCurrencies(0, count), Diamonds call ChangeCurrencies(count, 0),
				// and any other section is handled as a VIP subscription.
				default:
				if (_data.GameType == EShopSection.Keys) {
					_gc.DataC.ChangeCurrencies(0, _data.NewCount);
				} else if (_data.GameType == EShopSection.Diamonds) {
					_gc.DataC.ChangeCurrencies(_data.NewCount, 0);
				} else {
					// The editor has no store receipt, so the subscription is switched on
					// directly.
					if (Application.platform == RuntimePlatform.WindowsEditor ||
						Application.platform == RuntimePlatform.OSXEditor) {

						_gc.DataC.Data.VIPSubscriptionState = true;
						UpdateSubscriptionState(true);

					}
				
					// The return value is ignored; the call only syncs the saved flag when the
					// Purchaser can check.
					GetVIPSubscriptionState();
					_gc.MenuUI.ShopUI.Reload();
					if (_gc.MenuUI.VIPUI.FromSponsorScreen) {
						GameController.instance.MenuUI.SponsorUI.Close(true);
					}

					if (_gc.MenuUI.VIPUI.Referer == EVIPWindowReferer.EndChapterWindow) {
						_gc.BookC.GetBookUIC().ShowChapterEndWindow(false, true);
					}
						
					if (UserBehaviourInVIP != null && !UserBehaviourInVIP.PlayerAcceptedOffer) UserBehaviourInVIP.PlayerAcceptedOffer = true;

					_gc.MenuUI.VIPUI.FromSponsorScreen = false;

					_gc.MenuUI.VIPUI.Close();
					
					if (_gc.MenuUI.ShopUI.isOpened()) _gc.MenuUI.ShopUI.Close();
					KeysController.Instance.CheckKeysCount((int)_gc.DataC.Keys);
					
				}

				// The top bar, the active choice and the snapshot are refreshed only for non-VIP
				// purchases.
				if (_data.GameType != EShopSection.VIP) {
					_gc.MenuUI.UpdateTopBlockCurrencies();
					GameController.instance.BookC.ReloadChoiceIfItsActive();
					GameController.instance.BookC.ResaveSnapshotAfterPurchase();
				}

				string _label = Localiz.G ("SuccessfulPurchaseText");
				if (_data.GameType != EShopSection.VIP) {
					// Only the first bought item is recorded; for example Diamonds with GameID 3
					// gives "Diamonds3".
					if (UserBehaviourInShop != null && string.IsNullOrEmpty(UserBehaviourInShop.PlayerBuyedItem)) {
						UserBehaviourInShop.PlayerBuyedItem = _data.GameType.ToString() + _data.GameID;
					}
				}
				else {
					_label = Localiz.G ("SuccessfulSubscriptionText");
				}

				_uic.OpenInformationWindow(_label);

				// This runs for any section when the source is the reduce-waiting window, after
				// the information window opens.
				if (PurchaseSource == PurchaseSourceEnum.ReduceTicketsWaitingWindow) {
					KeysController.Instance.SetReduceWaitingSuccessPurchaseState();
					KeysController.Instance.CloseReduceWaitingLimitWindow();
				}
				break;
			}
		};

		// For started purchases the reward is applied first, so the validation result never
		// withholds it.
		if (PurchaseWasStarted) {

			_act.Invoke();
			if (GameController.GetPlatform() == RuntimePlatform.IPhonePlayer) {

				// For example "1000000123" gives true, while an empty or null id gives false.
				bool _tr_id_digit_validation = IsDigitsOnly(_rev_data.TransactionID);
				AnalyticsC.Instance.SendIAPInfoEvent (_data.GameType.ToString (), _data.GameID, _unity_valid, _tr_id_digit_validation, _rev_data.TransactionID);

				if (_data.GameType != EShopSection.VIP) {
					
					// In validation mode the receipt is parsed as UnityIAPReceipt and its Payload
					// is sent to the server.
					if (_gc.ServerM.JSONData.IAPValidationMode) {
						if (!string.IsNullOrEmpty (_receipt)) {
							var loaded_data = JsonUtility.FromJson<UnityIAPReceipt> (_receipt);
							if (loaded_data != null) {
                                var receipt = loaded_data.Payload;
								_gc.ServerM.BeginItunesValidationProcess (receipt, (ServerIAPValidationResult _validation_info) => {
									if (_validation_info.result == 1) {
										// A server success is downgraded to 0 when the bundle id
										// or the product id does not match this item's MarketID.
										if (_validation_info.bid != "com.examplestudio.stories" || _validation_info.product_id != _data.MarketID)  {
											_validation_info.result = 0;
											_validation_info.error = "invalid bid or product id, bid: " + _validation_info.bid + ", pid: " + _validation_info.product_id;
										}
									}
									// Revenue is sent only when the server result is 1 and the
									// transaction id is digits only; otherwise the user is flagged
									// and MadeFakePurchases is set.
									if (_validation_info.result == 1 && _tr_id_digit_validation) {

										AnalyticsC.Instance.SendIAPData (_rev_data);
									} else {
										DevToDev.Analytics.ActiveUser.Cheater = true;
										_gc.DataC.Data.Stats.MadeFakePurchases = true;
										AnalyticsC.Instance.SendFakeIAPEvent(_validation_info.error);
									}
									Debug.Log (JsonUtility.ToJson (_validation_info));
									
									// A second receipt check by the analytics SDK; its status is
									// only reported in an event, together with the server result.
									DevToDev.AntiCheat.VerifyReceipt(receipt, string.Empty, string.Empty, 
										(DevToDev.ReceiptVerificationStatus status) => {
											AnalyticsC.Instance.SendIAPValidationInfoEvent (_data.GameType.ToString (), _data.GameID, _unity_valid, 
												status.ToString(), 
												_tr_id_digit_validation, 
												_rev_data.TransactionID, 
												_validation_info.result, 
												_validation_info.error);
										});

								});
							}
						}
					} else {
						// Without validation mode, iOS revenue still needs a digits-only
						// transaction id.
						if (_tr_id_digit_validation) {
							AnalyticsC.Instance.SendIAPData (_rev_data);
						}
					}
				} else {
					AnalyticsC.Instance.SendAppsFlyerVIPSubscriptionInfo();
				}

			}
			// This is a separate check, not an else. On Android the receipt Payload is itself JSON
			// whose json field holds the purchaseToken.
			if (GameController.GetPlatform() == RuntimePlatform.Android) {

				if (_data.GameType != EShopSection.VIP) {
					
					if (_gc.ServerM.JSONData.IAPValidationMode) {
						if (!string.IsNullOrEmpty (_receipt) &&
							Application.platform != RuntimePlatform.WindowsEditor &&
							Application.platform != RuntimePlatform.OSXEditor) {

							var loaded_data = JsonUtility.FromJson<UnityIAPReceipt> (_receipt);
							if (loaded_data != null) {
                                var receipt = loaded_data.Payload;
                                var payload = JsonUtility.FromJson<GPlayPayload>(receipt);
                                var json_payload = JsonUtility.FromJson<GPlayPayloadJSON>(payload.json);

                                UnityEngine.Debug.Log("payload android: " + receipt);
								if (payload != null && json_payload != null) {

                                    _gc.ServerM.BeginGPlayValidationProcess(json_payload.purchaseToken, _data.MarketID, (ServerIAPValidationResult _validation_info) => {
										if (_validation_info.result == 1) {
											AnalyticsC.Instance.SendIAPData (_rev_data);
										} else {
											DevToDev.Analytics.ActiveUser.Cheater = true;
											_gc.DataC.Data.Stats.MadeFakePurchases = true;
											AnalyticsC.Instance.SendFakeIAPEvent (_validation_info.error);
										}
										Debug.Log (JsonUtility.ToJson (_validation_info));

										AnalyticsC.Instance.SendIAPValidationInfoEvent (_data.GameType.ToString (), _data.GameID, false, 
											"", 
											false, 
											_rev_data.TransactionID, 
											_validation_info.result, 
											_validation_info.error
										);
									});

								}
							}
						}
					} else {
						// Without validation mode, Android revenue is sent without any check.
						AnalyticsC.Instance.SendIAPData (_rev_data);
					}

				}
			}
			Debug.Log ("complete purchase end");
		} 
		else {
			// Recovered offers are handed to the book offers controller and not rewarded here;
			// both paths show the restored message.
			if (_data.GameType == EShopSection.Offers) {
				GameController.instance.BOffersC.PlanPurchaseOfferRecovering();
			} else {
				_act.Invoke();
			}
			
			_uic.OpenInformationWindow(Localiz.G ("PurchaseWasReceoveredSuccessfully"));
		}

		// Reset on every path, so the next completion counts as recovered unless a new purchase
		// starts.
		PurchaseWasStarted = false;
	}

	/// <summary>
	/// Accepts only ASCII '0' to '9'; for example "12a" gives false, as does null or empty.
	/// </summary>
	public static bool IsDigitsOnly(string str) {
		if (string.IsNullOrEmpty(str)) return false;
		foreach (char c in str) {
			if (c < '0' || c > '9')
				return false;
		}
		return true;
	}

	public static WhatUserDidInTheShop UserBehaviourInShop = null;
	public static WhatUserDidInTheVipPanel UserBehaviourInVIP = null;

	/// <summary>
	/// Debug mode returns the tester setting, and the editor returns the saved flag. Otherwise,
	/// once the Purchaser is ready, the store result wins and is saved only when it differs.
	/// </summary>
	public static bool GetVIPSubscriptionState() {
		if (GameController.instance != null && GameController.instance.IsDBGModeActive()) {
			return GameController.instance.DataC.Data.Settings.TesterModeVIPState;
		}

		bool _data_state = GameController.instance.DataC.Data.VIPSubscriptionState;
	
		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.OSXEditor) {
			return _data_state;
		}

		if (GetPurchaserComp().IsReadyToCheckSubscription()) {		
			bool _result = GetPurchaserComp().IsSubscriptionActive();
			if (_result != _data_state)  {
				UpdateSubscriptionState(_result);
			}
			return _result;
		}
		else {
			return _data_state;
		}
	}

	/// <summary>
	/// PlayerHasHadVIPEver only ever becomes true. The state is saved before the menu is updated.
	/// </summary>
	public static void UpdateSubscriptionState(bool _state) {
		GameController _gc = GameController.instance;
		_gc.DataC.Data.VIPSubscriptionState = _state;
		if (_state == true && !_gc.DataC.Data.Stats.PlayerHasHadVIPEver)
			_gc.DataC.Data.Stats.PlayerHasHadVIPEver = true;
		_gc.DataC.Save();

		_gc.MenuUI.UpdateSubscriptionState (_state);
	}
	
	/// <summary>
	/// Always false in the editor, whatever the saved stats hold.
	/// </summary>
	public static bool HasPlayerEverHadSubscription() {
		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.OSXEditor) {
			return false;
		}
		return GameController.instance.DataC.Data.Stats.PlayerHasHadVIPEver;
	}

	/// <summary>
	/// The editor and debug mode skip the store. MakeReward then runs with PurchaseWasStarted
	/// already true, so it takes the started-purchase path.
	/// </summary>
	public static void ActivatePurchaseHandler(EShopSection _type, int _id, PurchaseSourceEnum _source) {

		GameController.instance.MenuUI.VisibleLightLoading (true);
		PurchaseWasStarted = true;
		PurchaseSource = _source;
		Debug.Log ("ActivatePurchaseHandler " + _type + " " + _id);
		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.OSXEditor ||
			GameController.instance.IsDBGModeActive()) {
			MakeReward (GetPurchaserComp().GetItemData(_type, _id), new RevenueData());
		} else {
			GetPurchaserComp().BuyItem(_type, _id);
		}
	}

	/// <summary>
	/// Hides the loading indicator and clears the started flag, but leaves PurchaseSource as it
	/// was.
	/// </summary>
	public static void PurchaseFail() {
		GameController.instance.MenuUI.VisibleLightLoading (false);
		if (PurchaseSource == PurchaseSourceEnum.PremiumChoiceOrEndChapterWindow) {
			GameController.instance.BookC.GetBookUIC().FailedPurchaseHandler();
		} else {
			GameController.instance.MenuUI.OpenInformationWindow(Localiz.G ("PuchaseFailText"));
		}
		PurchaseWasStarted = false;
	}

}
