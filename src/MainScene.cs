/*
 * The game's start: builds the main scene in code, as the scene file would, and runs the player.
 * Build creates every object the game's classes point to or look up, their components and the
 * fields the inspector sets; Application.LoadLevel(0) builds it again. Objects that start hidden
 * (screens, windows) start inactive. Buttons call what their OnClick calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.Detectors;

public static class MainScene
{
	/// <summary>
	/// Build is handed over as a delegate and not called here, so the scene is built whenever
	/// Player.Run invokes it.
	/// </summary>
	public static void Main(string[] _args)
	{
		Player.Run(Build);
	}

	public static void Build()
	{
		//  Controllers
		GameObject			gc_go = Go("GameController", null);
		// Every controller lives on this one object, and each reference on gc is assigned right
		// after its AddComponent. Unity runs Awake inside AddComponent on an active object, so
		// SaveLoadSystem has already read or created the save before the next controller is added.
		GameController		gc = gc_go.AddComponent<GameController>();
		gc.DataC			= gc_go.AddComponent<SaveLoadSystem>();
		gc.LocalizC			= gc_go.AddComponent<LocalizController>();
		gc.ExternalC		= gc_go.AddComponent<ExternalController>();
		gc.AnalyticsC		= gc_go.AddComponent<AnalyticsC>();
		gc.AdControl		= gc_go.AddComponent<AdController>();
		gc.ServerM			= gc_go.AddComponent<ServerManager>();
		// BundlesManager gets no field on gc; the only reference to it kept here is BundlesC.BM.
		BundlesManager		bm = gc_go.AddComponent<BundlesManager>();
		gc.BundlesC			= gc_go.AddComponent<BundlesController>();
		gc.BundlesC.BM		= bm;
		// ServerM must already be assigned above, or BundlesC.SM would be set to null.
		gc.BundlesC.SM		= gc.ServerM;
		gc.KeysC			= gc_go.AddComponent<KeysController>();
		gc.NotificationC	= gc_go.AddComponent<NotificationsController>();
		gc.SoundC			= gc_go.AddComponent<SoundController>();
		gc_go.AddComponent<AudioSource>();
		gc.GPGC				= gc_go.AddComponent<GPGController>();
		gc.BOffersC			= gc_go.AddComponent<BookOffersController>();
		gc.EngagementC		= gc_go.AddComponent<EngagementController>();
		// Purchaser, DevToDevSDK and AIReader are added without being stored in any field here.
		gc_go.AddComponent<Purchaser>();
		gc_go.AddComponent<DTDEditor.DevToDevSDK>();
		gc_go.AddComponent<AIReader>();

		//  Kept across scene reloads, so on its own object
		GameObject			timers_go = Go("TimersController", null);
		// The timer component is handed to KeysController as TimerC further down, and shares its
		// object with the TimeCheatingDetector.
		TimersController	timers = timers_go.AddComponent<TimersController>();
		timers_go.AddComponent<TimeCheatingDetector>();

		GameObject			cam_go = Go("Main Camera", null);
		cam_go.AddComponent<Camera>();
		cam_go.AddComponent<AudioListener>();

		//  The canvas and the menu
		GameObject			canvas_go = Go("Canvas", null);
		canvas_go.AddComponent<Canvas>();
		// MenuUIController sits on the canvas object itself, so CanvasGO and MainCanvasTF both
		// point at the object that holds it.
		MenuUIController	menu = canvas_go.AddComponent<MenuUIController>();
		Transform			canvas = canvas_go.transform;
		gc.MenuUI			= menu;
		menu.CanvasGO		= canvas_go;
		menu.MainCanvasTF	= canvas;
		menu.BookCovers		= Sprites("BookCover", 3);

		//  Top block: account type, currencies, keys timer
		menu.TopBlockGO		= Go("TopBlock", canvas);
		// Visible top-bar children hang under Root, while IphoneXWrapper is a sibling of Root with
		// its Image disabled.
		Transform			top = Go("Root", menu.TopBlockGO.transform).transform;
		Img("IphoneXWrapper", menu.TopBlockGO.transform).enabled = false;
		Btn("AccountTypeButton", top, menu.OpenVIPPanelFromProfileButton).gameObject.AddComponent<Image>();
		// Index 0 is the keys value and index 1 the diamonds value; each PlusButton is parented to
		// its value's Keys or Diamonds object and opens the shop with false for keys and true for
		// diamonds, the same flags PreBookUIController passes when keys or diamonds run short.
		menu.CurrenciesValue = new Text[] { Txt("Value", Go("Keys", top).transform), Txt("Value", Go("Diamonds", top).transform) };
		Btn("PlusButton", menu.CurrenciesValue[0].transform.parent, () => menu.OpenShopScreen(false));
		Btn("PlusButton", menu.CurrenciesValue[1].transform.parent, () => menu.OpenShopScreen(true));
		Btn("SettingsButton", top, menu.OpenSettingsScreen);

		KeysController		keys = gc.KeysC;
		keys.GC				= gc;
		keys.DataC			= gc.DataC;
		keys.TimerC			= timers;
		// The keys timer block starts inactive; its children are still created active, so they
		// show once the block is switched on.
		keys.TimerBlockGO	= Go("KeysTimer", top, false);
		keys.TimerBackgroundGO = Img("Background", keys.TimerBlockGO.transform).gameObject;
		keys.TimerLabel		= Txt("Label", keys.TimerBlockGO.transform);
		// ReduceButton is built first so that its label can be created as its Text child.
		keys.TimerButtonGO	= Btn("ReduceButton", keys.TimerBlockGO.transform, keys.SkipKeysWaitingForVideoAdHandler).gameObject;
		keys.ReduceButtonLabel = Txt("Text", keys.TimerButtonGO.transform);

		//  Main screen: slider, genre rows, footer
		menu.MainScreen		= Go("StartScreen", canvas);
		// Rt sets the size through the RectTransform's sizeDelta, here a 1080 by 1600 scroll area.
		menu.MainScrollView_RTF = Rt("ScrollView", menu.MainScreen.transform, 1080, 1600);
		menu.MainScrollView_RTF.gameObject.AddComponent<ScrollRect>();
		// Content is nested as ScrollView, Viewport, Content; the slider, the genre row pattern
		// and the footer are added under it in that sibling order.
		Transform			content = Go("Content", Go("Viewport", menu.MainScrollView_RTF).transform).transform;

		GameObject			slider_go = Go("Slider", content);
		MainDynamicSlider	slider = slider_go.AddComponent<MainDynamicSlider>();
		menu.SliderUI		= slider;
		slider.RootGO		= slider_go;
		slider.PlatesRoot	= Rt("Plates", slider_go.transform, 1080, 400);
		slider.PlatePattern	= Rt("PlatePattern", slider.PlatesRoot, 1000, 400);
		slider.PlatePattern.gameObject.AddComponent<Image>();
		slider.PlatePattern.gameObject.AddComponent<AssignDynamicSliderEvents2>();
		// One child per EMainSliderMode member, named from the member: PromoteVIP gives
		// PromoteVIPMode, and each holds an OfferTitle and an OfferDescription text.
		foreach (EMainSliderMode mode in Enum.GetValues(typeof(EMainSliderMode)))
		{
			Transform		mode_tf = Go(mode + "Mode", slider.PlatePattern).transform;
			Txt("OfferTitle", mode_tf);
			Txt("OfferDescription", mode_tf);
		}
		slider.WhitePointTF	= Rt("WhitePoint", slider_go.transform, 10, 10);
		slider.BlackPointPatternTF = Rt("BlackPoint", slider_go.transform, 10, 10);
		slider.CarouselFreePlates = Sprites("CarouselFreePlate", 5);

		//  Genre row pattern with its book pattern, copied per genre and per book
		menu.GenreBlockRecent = Rt("GenreBlock", content, 1080, 320);
		UICategoryPattern	genre = menu.GenreBlockRecent.gameObject.AddComponent<UICategoryPattern>();
		genre.TitleBckgImg	= Img("Title", menu.GenreBlockRecent);
		genre.TitleLabel	= Txt("Label", genre.TitleBckgImg.transform);
		// ContentRTF is three levels down, GenreBlock, ScrollView, Viewport, Content, and is sized
		// 400 by 280, the height of one book pattern.
		genre.ContentRTF	= Rt("Content", Go("Viewport", Go("ScrollView", menu.GenreBlockRecent).transform).transform, 400, 280);
		genre.BookPatternRTF = Rt("BookPattern", genre.ContentRTF, 190, 280);
		// The book pattern's PressBookAnim gets every field PressBookAnim itself declares, each a
		// named child of the pattern.
		PressBookAnim		book_pattern = genre.BookPatternRTF.gameObject.AddComponent<PressBookAnim>();
		Transform			bp = genre.BookPatternRTF;
		book_pattern.CoverImg		= Img("Cover", bp);
		book_pattern.BorderImg		= Img("Border", bp);
		// The border is hidden from the start; the cover stays visible.
		book_pattern.BorderImg.gameObject.SetActive(false);
		book_pattern.ProgressLabel	= Txt("Progress", bp);
		book_pattern.NewBlockTF		= Rt("New", bp, 80, 30);
		book_pattern.NewLabel		= Txt("Text", book_pattern.NewBlockTF);
		book_pattern.UpdatesWeeklyBlockTF = Rt("UpdatesWeekly", bp, 190, 30);
		book_pattern.UpdWeeklyLabel	= Txt("Text", book_pattern.UpdatesWeeklyBlockTF);
		book_pattern.FinishMarkBlockTF = Rt("FinishMark", bp, 60, 60);
		// Both lock overlays cover the whole 190 by 280 book; their Text children are created but
		// not stored.
		book_pattern.LockVIPBlockTF	= Rt("LockVIP", bp, 190, 280);
		Txt("Text", book_pattern.LockVIPBlockTF);
		book_pattern.LockRegularBlockTF = Rt("LockRegular", bp, 190, 280);
		Txt("Text", book_pattern.LockRegularBlockTF);

		Transform			footer = Go("Footer", content).transform;
		Btn("VKButton", footer, menu.OpenVKPageFromFooter);
		Btn("FBButton", footer, menu.OpenFBPageFromFooter);

		//  The book, drawn over the menu and under its screens
		GameObject			book_go = Go("Book", canvas);
		BookController		book = book_go.AddComponent<BookController>();
		book.BookID			= string.Empty;
		// FlowPlayer and UIC are components on the book object itself.
		book.FlowPlayer		= book_go.AddComponent<AJFlowPlayer>();
		book.UIC			= book_go.AddComponent<UIController>();
		//  Until the first book builds its screen from the bundle, the menu asks this one (IsOfferWindowShowed)
		book.UIC.BookUI		= Go("BookUI", book_go.transform, false).AddComponent<UIBookInfo>();
		// RootTF is BookUI's own transform, not a separate child.
		book.UIC.BookUI.RootTF = book.UIC.BookUI.transform;
		// The book shares gc's offers and bundles controllers instead of creating its own, and
		// gc.BookC is set last so the preview window can reach it through GameController.
		book.BOffersC		= gc.BOffersC;
		book.BC				= gc.BundlesC;
		gc.BookC			= book;

		//  Book preview
		GameObject			prebook_go = Go("PreBookScreen", canvas, false);
		menu.PreBookUI		= prebook_go.AddComponent<PreBookUIController>();
		menu.PreBookUI.LastOpenedBook = string.Empty;
		menu.PreBookUI.WindowGO = Go("Window", prebook_go.transform);
		Transform			pre_win = menu.PreBookUI.WindowGO.transform;
		// Cover and the four labels are found by child name when the preview is filled, so their
		// names must match the lookups there.
		Img("Cover", pre_win);
		foreach (string label in new string[] { "Name", "Description", "ChapterDescription", "Progress" })
			Txt(label, pre_win);
		// ReadButton and its Text child are also found by name; the button is hidden for a
		// finished book with no paid chapter.
		Txt("Text", Btn("ReadButton", pre_win, menu.PreBookUI.ReadButtonHandler));
		Btn("CloseButton", pre_win, menu.PreBookUI.Close);

		//  Shop
		GameObject			shop_go = Go("ShopScreen", canvas, false);
		menu.ShopUI			= shop_go.AddComponent<ShopUIController>();
		Txt("Title", shop_go.transform);
		Btn("CloseButton", shop_go.transform, menu.CloseShopScreen);
		menu.ShopScrollView_RTF = Rt("ScrollView", shop_go.transform, 1080, 1400);
		menu.ShopScrollView_RTF.gameObject.AddComponent<ScrollRect>();
		// The item pattern sits under ScrollView, Viewport, Content and is deactivated only after
		// its texts and icons are added.
		RectTransform		item = Rt("ItemPattern", Go("Content", Go("Viewport", menu.ShopScrollView_RTF).transform).transform, 1000, 200);
		item.gameObject.AddComponent<ShopItemStates>();
		foreach (string label in new string[] { "Name", "Count", "Profit", "Price" })
			Txt(label, item);
		Img("DiamondIcon", item);
		Img("KeyIcon", item);
		item.gameObject.SetActive(false);

		//  Sponsor and VIP windows (VIP opens over the sponsor screen)
		GameObject			sponsor_go = Go("SponsorScreen", canvas, false);
		menu.SponsorUI		= sponsor_go.AddComponent<SponsorScreenUIC>();
		Transform			sponsor_win = Go("Window", sponsor_go.transform).transform;
		Btn("SubscribeButton", sponsor_win, menu.SponsorUI.SubscribeHandler);
		// Close takes an argument, so it is wrapped in a lambda; the VIP window's Close takes none
		// and is passed directly.
		Btn("CloseButton", sponsor_win, () => menu.SponsorUI.Close(false));

		GameObject			vip_go = Go("VIPScreen", canvas, false);
		menu.VIPUI			= vip_go.AddComponent<VIPSubscriptionUIC>();
		Transform			vip_win = Go("Window", vip_go.transform).transform;
		Txt("Price", vip_win);
		Btn("SubscribeButton", vip_win, menu.VIPUI.SubscribeHandler);
		Btn("CloseButton", vip_win, menu.VIPUI.Close);

		//  Settings
		GameObject			settings_go = Go("SettingsScreen", canvas);
		SettingsUIScreen	settings = settings_go.AddComponent<SettingsUIScreen>();
		menu.SettingsUI		= settings;
		settings.RootGO		= Go("Root", settings_go.transform, false);
		Transform			set_root = settings.RootGO.transform;
		// Both switcher fields hold the button Transforms, each given an OffState and an OnState
		// child just after.
		settings.SoundSwithcer = Btn("SoundSwitcher", set_root, settings.SwitchSoundHandler);
		settings.MusicSwithcer = Btn("MusicSwitcher", set_root, settings.SwitchMusicHandler);
		foreach (Transform switcher in new Transform[] { settings.SoundSwithcer, settings.MusicSwithcer })
		{
			Go("OffState", switcher);
			Go("OnState", switcher);
		}
		Txt("Text", Btn("RestorePurchasesButton", set_root, settings.RestorePurchasesHandler));
		Txt("Text", Btn("AcceptButton", set_root, settings.Save));
		Txt("Text", Btn("ClearProgress", set_root, settings.TesterCleanProgressHandler));
		Txt("Text", Btn("CleanCache", set_root, settings.TesterCleanCacheHandler));
		Btn("CloseButton", set_root, settings.Close);
		Transform			testers = Go("TestersBlock", set_root).transform;
		settings.TesterSwitchDBGButtonText = Txt("Text", Btn("DBGButton", testers, settings.TesterSwitchDBGMode));
		settings.TesterSwitchVIPButtonText = Txt("Text", Btn("VIPButton", testers, settings.TesterSwitchVIPMode));
		settings.TesterResultLabel = Txt("ResultLabel", testers);
		settings.TesterChapterNInput = Go("ChapterInput", testers).AddComponent<InputField>();
		Btn("MoveChapterButton", testers, settings.TesterMoveChapter);
		Btn("CleanLastBookButton", testers, settings.TesterCleanLastBook);

		//  Book loading screen
		menu.LoadingScreen	= Go("LoadingScreen", canvas, false);
		Img("Cover", menu.LoadingScreen.transform);
		menu.LoadingScreenText = Txt("Text", menu.LoadingScreen.transform);
		menu.LoadingScreenFillLine = Img("FillLine", menu.LoadingScreen.transform);

		//  Game loading screen and the first-story chooser
		GameObject			gl_go = Go("GameLoadingScreen", canvas);
		GameLoadingScreenUI	game_loading = gl_go.AddComponent<GameLoadingScreenUI>();
		menu.GameLoadingUI	= game_loading;
		game_loading.RootGO	= Go("Root", gl_go.transform);
		// The two panels are 1080 by 960 each, together 1080 by 1920, the size of the chooser
		// window.
		game_loading.TopPanel = Rt("TopPanel", game_loading.RootGO.transform, 1080, 960);
		game_loading.BottomPanel = Rt("BottomPanel", game_loading.RootGO.transform, 1080, 960);
		game_loading.FillLine = Img("FillLine", Go("LoadingBar", game_loading.RootGO.transform).transform);
		game_loading.ChooseFirstStoryWindow = Rt("ChooseFirstStoryWindow", gl_go.transform, 1080, 1920, false);
		Transform			chooser = game_loading.ChooseFirstStoryWindow;
		Txt("Title", chooser);
		Txt("OrLabel", chooser);
		// FantasyButton passes 1 and AdventureButton passes 0 to the same handler.
		Txt("Text", Btn("FantasyButton", chooser, () => game_loading.ChooseFirstStoryHandler(1)));
		Txt("Text", Btn("AdventureButton", chooser, () => game_loading.ChooseFirstStoryHandler(0)));

		//  Windows
		keys.ReduceWaitingWindowRoot = Window("ReduceWaitingWindow", canvas);
		Txt("Text", Btn("HandlerButton", keys.ReduceWaitingWindowRoot, keys.BuyTicketsFromReduceWaitingWindow));
		Btn("CloseButton", keys.ReduceWaitingWindowRoot, keys.CloseReduceWaitingLimitWindow);

		menu.SocialNetworksWindowGO = Window("SocialNetworksWindow", canvas).gameObject;
		Btn("VKButton", menu.SocialNetworksWindowGO.transform, menu.OpenVKPageFromRewardWindow);
		Btn("FBButton", menu.SocialNetworksWindowGO.transform, menu.OpenFBPageFromRewardWindow);
		Btn("CloseButton", menu.SocialNetworksWindowGO.transform, menu.HideSocialNetworksWindow);

		menu.AskGenderWindow = Window("AskGenderWindow", canvas);
		Txt("SmallText", menu.AskGenderWindow);
		// The gender goes to GameController as the literal strings male and female.
		Txt("Text", Btn("MaleButton", menu.AskGenderWindow, () => gc.ChooseGenderHandler("male")));
		Txt("Text", Btn("FemaleButton", menu.AskGenderWindow, () => gc.ChooseGenderHandler("female")));

		menu.InformationWindowRoot = Window("InformationWindow", canvas);
		Txt("Text", Btn("CloseButtonBig", menu.InformationWindowRoot, menu.CloseInformationWindowByBigButton));
		Btn("CloseButton", menu.InformationWindowRoot, menu.CloseInformationWindowBySmallButton);

		menu.AskWindowRoot	= Window("AskWindow", canvas);
		Txt("Text", Btn("ConfirmButton", menu.AskWindowRoot, menu.AskWindowYesHandler));
		Txt("Text", Btn("CancelButton", menu.AskWindowRoot, menu.AskWindowNoHandler));

		menu.AskiOSNotificationsWindowRoot = Window("AskiOSNotificationsWindow", canvas);
		Txt("Text", Btn("ConfirmButton", menu.AskiOSNotificationsWindowRoot, menu.iOSAskNotificationConfirmHandler));
		Txt("Text", Btn("CancelButton", menu.AskiOSNotificationsWindowRoot, menu.iOSAskNotificationCancelHandler));

		menu.RateWindowAndroid = Window("RateWindowAndroid", canvas);

		menu.VideoAdRewardWindow = Window("VideoAdRewardWindow", canvas).gameObject;
		// Find relies on the Text child Window has just created; without it Find returns null and
		// GetComponent throws.
		menu.VideoAdRewardWindowText = menu.VideoAdRewardWindow.transform.Find("Text").GetComponent<Text>();
		Btn("CloseButton", menu.VideoAdRewardWindow.transform, menu.CloseVideoAdRewardWindow);

		menu.NetworkErrorWindow = Window("NetworkErrorWindow", canvas);
		Txt("Title", menu.NetworkErrorWindow);
		Txt("Text", Btn("Button", menu.NetworkErrorWindow, menu.TryInternetAgainHandler));

		menu.LightLoadingScreenGO = Go("LightLoadingScreen", canvas, false);
		// The light loading screen starts hidden with its rotating icon inside.
		Go("Icon", menu.LightLoadingScreenGO.transform).AddComponent<LightLoadingIconRotater>();

		//  Fade between subchapters, found by name
		Img("SubchapterDivider", canvas).enabled = false;
	}

	#region Helpers

	/// <summary>
	/// New objects start active at the scene root; the parent is set only when one is given, and an
	/// object is deactivated after parenting, so children can still be added under it and stay
	/// active themselves.
	/// </summary>
	static GameObject Go(string _name, Transform _parent, bool _active = true)
	{
		GameObject	go = new GameObject(_name);
		if (_parent != null)
			go.transform.SetParent(_parent);
		if (!_active)
			go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The size comes from sizeDelta: a width of 1080 and a height of 400 give sizeDelta (1080,
	/// 400).
	/// </summary>
	static RectTransform Rt(string _name, Transform _parent, float _w, float _h, bool _active = true)
	{
		RectTransform	rtf = Go(_name, _parent, _active).GetComponent<RectTransform>();
		rtf.sizeDelta = new Vector2(_w, _h);
		return rtf;
	}

	static Text Txt(string _name, Transform _parent)
	{
		// Txt and Img always create active objects; the component goes on a fresh child named
		// _name.
		return Go(_name, _parent).AddComponent<Text>();
	}

	static Image Img(string _name, Transform _parent)
	{
		return Go(_name, _parent).AddComponent<Image>();
	}

	//  A button whose OnClick calls _on_click
	static Transform Btn(string _name, Transform _parent, UnityEngine.Events.UnityAction _on_click)
	{
		GameObject	go = Go(_name, _parent);
		// The listener is added at run time, not saved, and the Transform is returned so a Text
		// child can be hung under the button.
		go.AddComponent<Button>().onClick.AddListener(_on_click);
		return go.transform;
	}

	//  A hidden window with its main text
	static RectTransform Window(string _name, Transform _parent)
	{
		// Every window shares one size, 900 by 600, and starts hidden.
		RectTransform	rtf = Rt(_name, _parent, 900, 600, false);
		Txt("Text", rtf);
		return rtf;
	}

	//  Blank placeholder sprites named <_prefix>1..<_n>
	static Sprite[] Sprites(string _prefix, int _n)
	{
		Sprite[]	sprites = new Sprite[_n];
		for (int i = 0; i < _n; ++i)
			sprites[i] = new Sprite { name = _prefix + (i + 1) };
		return sprites;
	}

	#endregion
}
