// Rules the jobs rest on, checked in the running game: prompts, keys refill, store rewards, offers, bundles, load recovery.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Drives the whole game through the harness G. Each test launches with a fresh or reused data
/// folder, acts through player commands or direct calls, and checks the screen dump, the console
/// output or the save read back from prefs.json. Many tests launch twice: the first ToMenu or
/// ToBook writes a save, and a second launch over the same folder (G.Data) applies an edit to it,
/// so the rule is tested from a saved state. GameController.instance, its offer controller and
/// AJFlowPlayer.instance are reached directly to set numbers the UI would take long to produce.
/// </summary>
public class GameRulesTests
{

	[Theory]
	[InlineData(1, 0, false)]
	[InlineData(2, 2, false)]
	[InlineData(5, 1, true)]
	public void NoRatePromptBeforeItsChapterCountAfterTwoCancelsOrOnceAnswered(int _chapters, int _cancels, bool _answered)
	{
		G.ToMenu();
		// Relaunches over the first launch's folder with edited stats. Row 1 has too few chapters,
		// row 2 two cancels, row 3 an answered prompt, and none may show the prompt text.
		G.ToMenu(G.Data, d => { d.Stats.ChaptersFromAskRate = _chapters; d.Stats.RateWindowCancelCount = _cancels; d.Stats.PlayerConfirmedRate = _answered; });
		// The trigger is called directly instead of finishing chapters; the frame after it gives
		// any window the chance to appear.
		G.Do("call GameController.AskAboutRateTrigger");
		Player.Frame();
		Assert.DoesNotContain("Оцените", G.Screen());
	}

	[Theory]
	[InlineData(3, false)]
	[InlineData(9, true)]
	public void NoSocialPromptBeforeFourChaptersOrASecondTime(int _chapters, bool _shown_before)
	{
		G.ToMenu();
		// Row 1 has three chapters, under four; row 2 has nine but was shown before.
		G.ToMenu(G.Data, d => { d.Stats.ChaptersFromAskSocial = _chapters; d.Stats.PlayerWasShownSocial = _shown_before; });
		G.Do("call GameController.AskAboutSocialTrigger");
		Player.Frame();
		Assert.DoesNotContain("SocialNetworksWindow", G.Screen());
	}

	[Theory]
	[InlineData(0, 10, 1, true)]
	[InlineData(0, 7210, 2, false)]
	[InlineData(1, 18000, 2, false)]
	public void KeysRefillGrantsDueKeysUpToTheCap(int _keys, int _overdue_seconds, int _keys_after, bool _timer_after)
	{
		G.ToMenu();
		G.ToMenu(G.Data, d =>
		{
			d.Currencies.Keys = _keys;
			d.KeysData.IsRecoveringKeysActive = true;
			// The next key fell due this many seconds ago. The product is long because
			// TicksPerSecond is long, so 18000 s (180,000,000,000 ticks) does not overflow an int.
			d.KeysData.RecoveringNextKeyFinishTimer = DateTime.UtcNow.Ticks - _overdue_seconds * TimeSpan.TicksPerSecond;
		});
		// With 0 keys, 10 s overdue gives 1 key with the timer still on, and 7210 s gives 2 and
		// stops it. With 1 key, 18000 s also stops at 2, the cap.
		G.Shows("Keys\n        Value \"" + _keys_after + "\"");
		Assert.Equal(_keys_after, (int)G.GC.DataC.Keys);
		Assert.True(G.Until(() => G.GC.DataC.Data.KeysData.IsRecoveringKeysActive == _timer_after, 10f));
	}

	[Fact]
	public void NearestBookTimerKeepsTheHeldDateItShows()
	{
		G.ToMenu();
		G.ToMenu(G.Data, d =>
		{
			var lis = new BookLoadData("Lis_1");
			lis.SetSnapshot(ESnapshotType.LastDialogPhrase, new StorySnapshot { Type = ESnapshotType.LastDialogPhrase, CurrentChapterIndex = 2 });
			d.Books.Add(lis);
		});
		// A release three days away: the chapter already read holds the book a week longer.
		string next = DateTime.UtcNow.AddDays(3).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
		// The catalogue entry gets a profile with one public chapter, two for VIP, and the next
		// update three days out.
		AvailableBookInfo book = G.GC.ServerM.getBookInfoByID("Lis_1");
		book.Profile = new AvailableBookProfile(new ServerBookData { Profiles = new ServerBookProfiles { Public = new ServerBookProfile { AvailableChapters = 1, VIPAvailableChapters = 2, NextUpdate = next } } });
		G.GC.MenuUI.UpdateSubscriptionState(false);
		Player.Frame();
		// The expected text is GetNextUpdateDate(false) plus 7 days, formatted by the same
		// localizer the screen uses.
		string held = LocalizController.instance.GetLocalizedBookUpdateTimer(book.Profile.GetNextUpdateDate(false).AddDays(7));
		// Reads the quoted Text value on the line after LockRegular in the screen dump; with no
		// match it gives an empty string.
		Func<string> shown = () => Regex.Match(G.Screen(), "LockRegular\n *Text \"([^\"]*)\"").Groups[1].Value;
		Assert.Equal(held, shown());
		// The held date must still show after Player.Frame(301f), not only on the first frame.
		Player.Frame(301f);
		Assert.Equal(held, shown());
	}

	[Fact]
	public void LastBookGoneFromTheCatalogueLeavesTheLaunchToFinish()
	{
		G.ToBook();
		// Relaunches over the same folder with the last opened book and its save entry renamed to
		// an id the catalogue lacks. The launch must still reach its push-notification line with
		// no exception printed.
		G.Launch(_data: G.Data, _edit: d =>
		{
			d.Stats.LastOpenedStoryID = "Gone_1";
			d.Books.Find(b => b.ID == "Paradise_1").ID = "Gone_1";
		});
		G.Prints("[DevToDev] push notifications started");
		Assert.DoesNotContain("Exception", G.Out);
	}

	[Fact]
	public void StoreRefusalLeavesTheKeys()
	{
		G.ToMenu();
		// Opens the shop from the keys plus button. Tapping Item0 is expected to end in a failed
		// purchase, and the keys stay at the starting 2.
		G.Do("tap Canvas/TopBlock/Root/Keys/PlusButton");
		G.Shows("Связка ключей");
		G.Do("tap Canvas/ShopScreen/ScrollView/Viewport/Content/Item0");
		G.Prints("OnPurchaseFailed");
		Assert.Equal(2, G.Saved().Currencies.Keys);
	}

	[Theory]
	[InlineData("keys.pack.1", 32, 20)]
	[InlineData("diamonds.pack.0", 2, 40)]
	public void PaidProductsGoToTheirCurrency(string _product, int _keys, int _diamonds)
	{
		G.ToMenu();
		// A consumable at 0.99 with a transaction id, passed straight to ProcessPurchase as a
		// store would. The two rows together fix a start of 2 keys and 20 diamonds: keys.pack.1
		// adds 30 keys, diamonds.pack.0 adds 20 diamonds, and each leaves the other currency as it
		// was.
		var product = new Product(new ProductDefinition(_product, _product, ProductType.Consumable), new ProductMetadata(0.99m)) { transactionID = "1" };
		UnityEngine.Object.FindObjectOfType<Purchaser>().ProcessPurchase(new PurchaseEventArgs(product));
		G.Shows("Покупка восстановлена!");
		Assert.Equal(_keys, G.Saved().Currencies.Keys);
		Assert.Equal(_diamonds, G.Saved().Currencies.Diamonds);
	}

	/// <summary>
	/// Ids are lowercased. An empty version gives v1 for preview and chapter names, but nothing
	/// after "_v" for offers. Chapter and bin names sit under a v&lt;version&gt;/ folder, and the
	/// chapter number follows "chapter".
	/// </summary>
	[Theory]
	[InlineData("Paradise_1", BundleTypeE.Preview, -1, "", "paradise_1_preview_v1")]
	[InlineData("Paradise_1", BundleTypeE.Chapter, 2, "", "v1/paradise_1_chapter2_v1")]
	[InlineData("Paradise_1", BundleTypeE.Bin, -1, "3", "v3/paradise_1_bin_v3")]
	[InlineData("Shism_1", BundleTypeE.Offers, -1, "", "shism_1_offers_v")]
	public void BundleNamesCarryTypeChapterAndVersion(string _id, BundleTypeE _type, int _n, string _version, string _name)
	{
		G.ToMenu();
		Assert.Equal(_name, G.GC.ServerM.GetRelevantBundleName(_id, _type, _n, _version));
	}

	[Theory]
	[InlineData("paradise_1_preview_v1", true)]
	[InlineData("paradise_1_preview_v9", false)]
	public void BundlesLoadWithProgressOrReportTheirError(string _name, bool _found)
	{
		G.ToMenu();
		BundlesManager bm = UnityEngine.Object.FindObjectOfType<BundlesManager>();
		AssetBundle got = null;
		string error = null;
		var progress = new List<float>();
		// Callbacks are bundle, progress and error; row 1 expects a bundle, row 2 an error.
		bm.GetAssetBundle("Paradise_1", _name, b => got = b, p => progress.Add(p), e => error = e);
		Assert.True(G.Until(() => got != null || error != null));
		// A failed load still reports progress ending at 1.
		if (!_found)
			Assert.Equal(1f, progress[progress.Count - 1]);
		Assert.Equal(_found, got != null);
		if (_found)
		{
			AssetBundle again = null;
			// Asked again with the id in capitals, the same bundle object must come back, so the
			// id is matched regardless of case; null callbacks are accepted.
			bm.GetAssetBundle("PARADISE_1", _name, b => again = b, null, null);
			Assert.Same(got, again);
		}
		else
			Assert.EndsWith("paradise_1/" + _name, error);
	}

	[Theory]
	[InlineData(1, "good", true)]
	[InlineData(3, "good", false)]
	[InlineData(1, "evil", false)]
	public void OfferActivatesOnlyWithinItsChaptersAndVars(int _chapter, string _var, bool _activated)
	{
		G.ToBook();
		// Only chapter 1 with variable "good" activates good_pack. Chapter 3 or variable "evil"
		// leave both the log line and the saved active list empty.
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", _chapter, new List<string> { _var });
		Assert.Equal(_activated, G.Out.Contains("BOC: ActivateOffer good_pack in Paradise_1 in system A"));
		Assert.Equal(_activated ? 1 : 0, G.Saved().OffersData.ActiveOffers.Count);
	}

	[Theory]
	[InlineData("good+2", 5, "")]
	[InlineData("good-1", 2, "")]
	[InlineData("good*1.5", 5, "")]
	[InlineData("good*1.5", 5, "ru-RU")]
	public void OfferResultFormulasUseTheBookCurrencies(string _formula, int _value, string _culture)
	{
		G.ToBook();
		// Currency.Good starts at 3: "good+2" gives 5, "good-1" gives 2, and "good*1.5" gives 4.5,
		// expected as 5.
		AJFlowPlayer.instance.GlobalVariablesList["Currency.Good"] = 3;
		G.GC.BOffersC.GetOfferDataForActiveBook("good_pack").Result.Values[0] = _formula;
		CultureInfo device = CultureInfo.CurrentCulture;
		// ru-RU writes decimals with a comma, yet the formula's 1.5 must still read as one and a
		// half; the empty name is the invariant culture. CurrentCulture belongs to the thread, so
		// finally puts it back for later tests.
		CultureInfo.CurrentCulture = new CultureInfo(_culture);
		try
		{
			G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		}
		finally
		{
			CultureInfo.CurrentCulture = device;
		}
		Assert.Equal(_value, G.Saved().OffersData.ActiveOffers[0].CalculatedResults.CalculatedValues[0]);
	}

	[Fact]
	public void ActiveOfferGoneFromTheServerDataExpiresAndTheCheckGoesOn()
	{
		G.ToBook();
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		// Renaming the server's offer leaves the saved good_pack unknown. The second check must
		// expire it and still go on to activate other_pack.
		G.GC.BOffersC.GetOfferDataForActiveBook("good_pack").ID = "other_pack";
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		Assert.Equal("good_pack", G.Saved().OffersData.ExpiredOffers.Single().OfferID);
		Assert.Equal("other_pack", G.Saved().OffersData.ActiveOffers.Single().OfferID);
	}

	/// A store that answers later, as one does while the player confirms the payment.
	class WaitingStore : IStoreController
	{
		public ProductCollection products { get; set; }
		/// <summary>
		/// Does nothing, so a purchase started with this store stays open until ProcessPurchase is
		/// called by hand.
		/// </summary>
		public void InitiatePurchase(Product _product) { }
	}

	[Fact]
	public void BookWithAnActiveOfferGoneFromTheServerDataOpens()
	{
		G.ToBook();
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		// Relaunches with the saved active offer renamed to one the server data lacks. The book
		// must open and the offer move to expired, and 30 frames later no load error may show.
		G.Launch(_data: G.Data, _edit: d => d.OffersData.ActiveOffers[0].OfferID = "old_pack");
		G.Shows("UI_Paradise_1(Clone)");
		Assert.True(G.Until(() => G.Saved().OffersData.ExpiredOffers.Count == 1));
		Player.Frames(30);
		Assert.DoesNotContain("Произошла ошибка при загрузке истории", G.Screen());
	}

	[Fact]
	public void OfferPaidAfterItExpiredIsStillBought()
	{
		G.ToBook();
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		int before = AJFlowPlayer.instance.GlobalVariablesList["Currency.Good"];
		// The private static store field is swapped for WaitingStore with the same products, and
		// finally puts it back because later tests share it.
		FieldInfo field = typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static);
		var store = (IStoreController)field.GetValue(null);
		field.SetValue(null, new WaitingStore { products = store.products });
		try
		{
			// Order matters: the purchase starts, the offer is deactivated while payment is
			// pending, then payment arrives for offers.books.0. It must be recorded as bought, not
			// expired, and add its 5 Good.
			ShopInfo.ActivatePurchaseHandler(EShopSection.Offers, 0, PurchaseSourceEnum.BookOfferWindow);
			G.GC.BOffersC.DeactivateOffer("Paradise_1", "good_pack", false);
			UnityEngine.Object.FindObjectOfType<Purchaser>().ProcessPurchase(new PurchaseEventArgs(store.products.WithID("offers.books.0")));
		}
		finally
		{
			field.SetValue(null, store);
		}
		Assert.Equal("good_pack", G.Saved().OffersData.BoughtOffers.Single().OfferID);
		Assert.Empty(G.Saved().OffersData.ExpiredOffers);
		Assert.Equal(before + 5, (int)AJFlowPlayer.instance.GlobalVariablesList["Currency.Good"]);
	}

	[Fact]
	public void OfferActivatesThenExpiresOnTheNextLaunch()
	{
		G.ToBook();
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		BOfferGameData offer = G.Saved().OffersData.ActiveOffers[0];
		// 3 Good in gives a formula result of 5. FinishDT is about a minute ahead; the 50 to 61 s
		// range allows for time spent in the test.
		Assert.Equal(5, offer.CalculatedResults.CalculatedValues[0]);
		Assert.InRange(new TimeSpan(offer.FinishDT - DateTime.Now.Ticks).TotalSeconds, 50, 61);
		// Relaunches with FinishDT one tick in the past.
		G.Launch(_data: G.Data, _edit: d => d.OffersData.ActiveOffers[0].FinishDT = DateTime.Now.Ticks - 1);
		G.Prints("BOC: Offer is expired");
		Assert.True(G.Until(() => G.Saved().OffersData.ExpiredOffers.Count == 1));
		Assert.Empty(G.Saved().OffersData.ActiveOffers);
	}

	[Fact]
	public void OfferRecoveryAddsTheResourcesToTheBooksOneEntry()
	{
		G.ToBook();
		G.GC.BOffersC.CheckChoiceCondition("Paradise_1", 1, new List<string> { "good" });
		int before = G.Saved().Books.Find(b => b.ID == "Paradise_1").GetSnapshot(ESnapshotType.LastDialogPhrase).GlobalVariables["Currency.Good"];
		// Pressing X is expected to bring the offer-recovery message. The 5 Good must land in the
		// single Paradise_1 entry, not in a second entry for the same book.
		G.Do("key X");
		G.Shows("Покупка предложения восстановлена");
		List<BookLoadData> books = G.Saved().Books.FindAll(b => b.ID == "Paradise_1");
		Assert.Single(books);
		Assert.Equal(before + 5, books[0].GetSnapshot(ESnapshotType.LastDialogPhrase).GlobalVariables["Currency.Good"]);
	}

	[Fact]
	public void FreshStartSavesTheLastChaptersNewVersion()
	{
		G.ToBook();
		BookLoadData d = G.GC.DataC.GetBookData("Paradise_1");
		// Chapter 1 is saved at version 0; once loading chapter 1 finishes, version 1 must be
		// saved.
		d.SetChapterVersion(1, "0");
		G.GC.DataC.SetBookData("Paradise_1", d);
		bool done = false;
		UnityEngine.Object.FindObjectOfType<BundlesManager>().LoadChapterBundles("Paradise_1", 1, false, b => done = true, p => { }, e => { });
		Assert.True(G.Until(() => done));
		Assert.Equal("1", G.GC.DataC.GetBookData("Paradise_1").GetChapterVersion(1));
	}

	[Theory]
	[InlineData(false, "0")]
	[InlineData(true, "1")]
	public void EarlierChapterKeepsItsSavedVersionWhileItsAssetsAreUnchanged(bool _grid_changed, string _version_after)
	{
		G.ToBook();
		BookLoadData d = G.GC.DataC.GetBookData("Paradise_1");
		d.SetChapterVersion(1, "0");
		// Adding a location id makes the saved grid for chapter 1 differ.
		if (_grid_changed)
			d.GetAssetGridV2().Chapters[0].LocationsIDs.Add("0x0101000000000999");
		G.GC.DataC.SetBookData("Paradise_1", d);
		var progress = new List<float>();
		bool done = false;
		string error = null;
		// Loading chapter 2 also settles chapter 1. With its grid unchanged it keeps version 0,
		// and the load fails looking for the v0 bundle. With the grid changed it moves to 1 and
		// progress reaches 1.
		UnityEngine.Object.FindObjectOfType<BundlesManager>().LoadChapterBundles("Paradise_1", 2, false, b => done = true, p => progress.Add(p), e => error = e);
		Assert.True(G.Until(() => done || error != null));
		Assert.Equal(_version_after, G.GC.DataC.GetBookData("Paradise_1").GetChapterVersion(1));
		if (_grid_changed)
			Assert.Equal(1f, progress[progress.Count - 1]);
		else
			Assert.EndsWith("paradise_1/v0/paradise_1_chapter1_v0", error);
	}
}
