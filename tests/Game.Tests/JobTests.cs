// One test per job, driven through the main scene built by the start, as a player drives it.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a fresh launch through G (Launch, ToMenu or ToBook) and then acts only
/// through G.Do commands, screen text checks and the save file read back by G.Saved().
/// </summary>
public class JobTests
{
	/// <summary>
	/// Path of the first book cover in the first genre row of the start screen; G.Do taps it with a
	/// "tap " prefix.
	/// </summary>
	const string Book = "Canvas/StartScreen/ScrollView/Viewport/Content/GenreBlock(Clone)/ScrollView/Viewport/Content/BookPattern(Clone)";


	[Fact]
	public void FirstLaunchOpensTheChooser()
	{
		G.Launch();
		G.Shows("С какой истории начнём?");
		Assert.Contains("Фэнтези", G.Screen());
		// On a first launch the save still records that no first story has been chosen.
		Assert.False(G.Saved().Stats.PlayerHasChosenFirstStory);
	}

	[Fact]
	public void MenuShowsGenreRowsWithCoversProgressAndMarks()
	{
		G.ToMenu();
		string s = G.Screen();
		Assert.Contains("Title [romance]", s);
		Assert.Contains("Title [sprite-mystic]", s);
		Assert.Contains("\"Мистика\"", s);
		Assert.Contains("Cover [cover]", s);
		Assert.Contains("Progress \"0/2\"", s);
		Assert.Contains("НОВИНКА", s);
		Assert.Contains("ОБНОВЛЯЕТСЯ", s);
	}

	[Fact]
	public void TappingABookOpensItsPreview()
	{
		G.ToMenu();
		G.Do("tap " + Book);
		G.Shows("PreBookScreen");
		string s = G.Screen();
		Assert.Contains("Name \"Потерянный рай\"", s);
		Assert.Contains("ChapterDescription \"Глава 1. Сад\"", s);
		Assert.Contains("ReadButton", s);
	}

	[Fact]
	public void ShopAndVIPOpenWithStorePrices()
	{
		G.ToBook();
		Transform plate = GameObject.Find("PremiumResPlate").transform;
		// The plate holds exactly two plus_icon children, and the shop button sits under the
		// second one, addressed as plus_icon[1].
		Assert.Equal(2, Enumerable.Range(0, plate.childCount).Count(i => plate.GetChild(i).name == "plus_icon"));
		G.Do("tap PremiumResPlate/plus_icon[1]/OpenShopInBookWrapper(Clone)");
		G.Shows("ShopScreen\n    Title \"Алмазы\"");
		Assert.Contains("Сундук алмазов", G.Screen());
		G.Do("tap Canvas/ShopScreen/CloseButton");
		G.Do("tap Canvas/TopBlock/Root/Keys/PlusButton");
		G.Shows("ShopScreen");
		Assert.Contains("Связка ключей", G.Screen());
		Assert.Contains("Price \"$0.99\"", G.Screen());
		G.Do("tap Canvas/ShopScreen/CloseButton");
		G.Do("tap Canvas/TopBlock/Root/AccountTypeButton");
		G.Shows("VIPScreen");
		Assert.Contains("Price \"$9.99\"", G.Screen());
	}

	[Fact]
	public void SoundSwitchIsSavedAndKeptForTheNextLaunch()
	{
		G.ToMenu();
		Assert.True(G.Saved().Settings.SoundIsEnable);
		G.Do("tap Canvas/TopBlock/Root/SettingsButton");
		G.Do("tap Canvas/SettingsScreen/Root/SoundSwitcher");
		G.Do("tap Canvas/SettingsScreen/Root/AcceptButton");
		Assert.False(G.Saved().Settings.SoundIsEnable);
		// Relaunches on the same data folder, so the switcher's off state can only come from what
		// the accept button wrote to disk.
		G.ToMenu(G.Data);
		G.Do("tap Canvas/TopBlock/Root/SettingsButton");
		G.Shows("SoundSwitcher\n        OffState");
	}

	[Fact]
	public void NoConnectionShowsTheWindowThenRetryStartsTheGame()
	{
		G.Launch(_online: false);
		G.Shows("Проверьте подключение к интернету.");
		Assert.DoesNotContain("ChooseFirstStoryWindow", G.Screen());
		// The player reads the window for a while: no check started before may still be running.
		System.Threading.Thread.Sleep(2500);
		Player.Frame();
		G.Do("tap Canvas/NetworkErrorWindow/Button");
		G.Shows("Подключение...");
		// The servers are still unreachable, so the retry falls back to the error window within 3
		// seconds.
		G.Shows("Проверьте подключение к интернету.", 3f);
		// Only after GAME_SERVERS points at the test server can the second retry get past the
		// window to the story chooser.
		Environment.SetEnvironmentVariable("GAME_SERVERS", G.ServerUrl);
		G.Do("tap Canvas/NetworkErrorWindow/Button");
		G.Shows("С какой истории начнём?");
		Assert.DoesNotContain("NetworkErrorWindow", G.Screen());
	}

	[Fact]
	public void DeepLinkBookIsTheFirstStory()
	{
		// The deep link names Lis_1, so even a tap on the fantasy button loads that book and
		// records it as the first story.
		G.Launch(_fb_link: "game://open?BookID=Lis_1");
		G.Shows("FantasyButton");
		G.Do("tap Canvas/GameLoadingScreen/ChooseFirstStoryWindow/FantasyButton");
		G.Prints("LoadBook Lis_1");
		Assert.Equal("Lis_1", G.Saved().Stats.PlayerFirstStory);
	}

	[Fact]
	public void CloudSaveReplacesTheData()
	{
		G.ToMenu();
		SaveLoadData cloud = G.Saved();
		cloud.Currencies.Diamonds = 77;
		cloud.Stats.PlayerGender = "female";
		string fresh = G.NewFolder();
		// The cloud copy is the current save with two changed fields, written as cloud.json into
		// an empty folder so nothing local competes with it.
		File.WriteAllText(Path.Combine(fresh, "cloud.json"), JsonConvert.SerializeObject(cloud));
		G.Launch(_data: fresh);
		G.Prints("UpdateGameStateAfterCloudDataLoaded");
		Assert.Equal(77, G.Saved().Currencies.Diamonds);
		Assert.Equal("female", G.Saved().Stats.PlayerGender);
	}

	[Fact]
	public void KeysTimerRunsBelowTheCapAndAVideoShortensIt()
	{
		G.ToMenu();
		// Relaunches with one key, which is below the cap and so should start key recovery.
		G.ToMenu(G.Data, d => d.Currencies.Keys = 1);
		G.Shows("KeysTimer");
		Assert.True(G.Until(() => G.Saved().KeysData.IsRecoveringKeysActive));
		long before = G.Saved().KeysData.RecoveringNextKeyFinishTimer;
		G.Do("call KeysController.SkipKeysWaitingForVideoAdHandler");
		Assert.True(G.Until(() => G.Saved().KeysData.RecoveringNextKeyFinishTimer < before));
		// Tick difference divided by TicksPerSecond with integer division: a 45-minute cut is
		// 27,000,000,000 ticks, giving 2700 seconds, checked within 5 seconds.
		Assert.Equal(45 * 60, (before - G.Saved().KeysData.RecoveringNextKeyFinishTimer) / TimeSpan.TicksPerSecond, 5.0);
	}

	[Fact]
	public void OfferRecoveryReportsWhenNothingCanBeRecovered()
	{
		G.ToMenu();
		// With no active offer, the recovery started by this key ends with the failure text.
		G.Do("key X");
		G.Shows("Восстанавливаем покупку предложения");
		G.Shows("Не удалось восстановить покупку предложения");
	}

	[Fact]
	public void SecondLaunchResumesTheBook()
	{
		G.ToBook();
		Assert.Equal("Paradise_1", G.Saved().Stats.LastOpenedStoryID);
		// Relaunching on the same folder, the saved LastOpenedStoryID makes the start reopen
		// Paradise_1 instead of the menu.
		G.Launch(_data: G.Data);
		G.Prints("LoadBook Paradise_1 True");
		G.Shows("UI_Paradise_1(Clone)");
	}

	[Fact]
	public void FirstChapterIsReadThroughItsChoicesToTheEndWindow()
	{
		G.ToBook();
		G.Shows("Утро. Сад. Тишину нарушают чьи-то шаги.");
		G.Do("key E");
		Assert.DoesNotContain("EndChapterWindow", G.Screen());
		// 30 characters at 5 a frame: the typing ends exactly on the text's end, and one tap goes on.
		G.Do("wait 1.5");
		G.Do("tap ContinueHandlerWrapper");
		G.Shows("Привет, Алекс! Я ждал(а) тебя.\"");
		G.Do("wait 1.5");
		G.Do("tap ContinueHandlerWrapper");
		G.Shows("Кто ты и откуда знаешь моё имя?", 5f);
		// These choice arguments are the same as in the later tests that also reach
		// EndChapterWindow.
		G.Read("EndChapterWindow", 1, 0, 1, 0);
		string s = G.Screen();
		Assert.Contains("Глава 1 пройдена!", s);
		Assert.Contains("Text2 \"Глава 2. Храм\"", s);
		Assert.Contains("premium_choice {book_id=Paradise_1", G.Out);
		// The premium choice taken on the way shows up as 10 Premium spent in the chapter_finish
		// event.
		Assert.Contains("chapter_finish {book_id=Paradise_1, chapter=Paradise_1-1-vv1, spent_Currency.Keys=0, spent_Currency.Premium=10", G.Out);
	}

	[Fact]
	public void NextChapterIsPaidWithAKey()
	{
		G.ToBook();
		G.Read("EndChapterWindow", 1, 0, 1, 0);
		// The right continue button opens chapter 2 and spends a key, leaving 1 and starting
		// recovery.
		G.Do("tap EndChapterWindow/ContinueButtonRight/Button");
		G.Prints("chapter_start {book_id=Paradise_1, chapter=Paradise_1-2");
		G.Shows("res_keys \"1\"");
		Assert.Equal(1, G.Saved().Currencies.Keys);
		Assert.True(G.Until(() => G.GC.KeysC.IsKeysRecovering()));
		G.Do("pause");
		G.Prints("UTC: Ключи восстановлены / Можно читать дальше!");
	}

	[Fact]
	public void WithoutKeysTheBuyWindowOpensAndTheStoreRefuses()
	{
		G.ToBook();
		G.Read("EndChapterWindow", 1, 0, 1, 0);
		G.Do("key G");
		G.Do("wait 0.1");
		G.Do("key G");
		G.Do("wait 0.1");
		G.Do("tap EndChapterWindow/ContinueButtonRight/Button");
		G.Shows("Недостаточно ключей!");
		G.Do("tap BuyResWindow/SmallButtonRight/Button");
		// The store refuses the purchase, so the key count stays at zero.
		G.Shows("Покупка не удалась.");
		Assert.Contains("OnPurchaseFailed", G.Out);
		Assert.Equal(0, G.Saved().Currencies.Keys);
	}

	[Fact]
	public void ChoiceActivatesAnOfferAndTheRecoveryAppliesIt()
	{
		G.ToBook();
		G.Read("StandartOfferWindow(Clone)", 1, 0);
		string s = G.Screen();
		Assert.Contains("Title \"Особое предложение\"", s);
		// Only the start of the timer text is matched, so the exact remaining seconds at read time
		// do not matter.
		Assert.Contains("Timer \"Осталось: 00:5", s);
		Assert.Contains("CurrencyValue \"5\"", s);
		Assert.Single(G.Saved().OffersData.ActiveOffers);
		G.Do("key X");
		G.Shows("Восстанавливаем покупку предложения");
		G.Shows("Покупка предложения восстановлена");
		Assert.Empty(G.Saved().OffersData.ActiveOffers);
	}

	[Theory]
	[InlineData("Android", "Вам нравится игра? Оцените её в Google Play!")]
	[InlineData("IPhonePlayer", "Вам нравится игра? Оцените её!")]
	public void ChapterEndBringsTheRateSocialAndPushPrompts(string _platform, string _rate)
	{
		G.ToMenu(_platform: _platform);
		// With the rate counter at 1, the social counter at 3 and no keys, all prompts fall due at
		// the end of this chapter.
		G.ToBook(G.Data, d => { d.Stats.ChaptersFromAskRate = 1; d.Stats.ChaptersFromAskSocial = 3; d.Currencies.Keys = 0; }, _platform);
		G.Read("EndChapterWindow", 1, 0, 1, 0);
		G.Shows(_rate);
		Assert.Contains("SocialNetworksWindow", G.Screen());
		// Only the IPhonePlayer run asks for push notifications, so the Android run ends here.
		Assert.Equal(_platform == "IPhonePlayer", G.Screen().Contains("Включить уведомления, чтобы узнать, когда восстановятся ключи?"));
		if (_platform != "IPhonePlayer")
			return;
		G.Do("tap Canvas/AskiOSNotificationsWindow/ConfirmButton");
		Assert.True(G.GC.DataC.Data.Stats.PlayerConfirmedPush);
		G.Shows("Спасибо! Вы получили 10 алмазов.");
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BookLoadSolverRecoversABrokenSnapshot(bool _no_chapter_start)
	{
		G.ToBook();
		// Every snapshot points at an entry that does not exist, and one case also drops the
		// chapter start snapshot, so the loader must fall back.
		G.Launch(_data: G.Data, _edit: d =>
		{
			BookLoadData book = d.Books.Find(b => b.ID == "Paradise_1");
			if (_no_chapter_start)
				book.Snapshots.RemoveAll(s => s.Type == ESnapshotType.LastChapterStart);
			foreach (StorySnapshot s in book.Snapshots)
				s.EntryObjectID = "0xDEAD";
		});
		G.Shows("Произошла ошибка при загрузке истории. Мы её восстановим.");
		// The solver restarts at index 0, so the chapter's first line is shown again.
		G.Prints("!!_max_index 0");
		G.Shows("Утро. Сад. Тишину нарушают чьи-то шаги.");
	}
}
