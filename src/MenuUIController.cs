/*
 * Runs the main menu UI. Init activates the top block and main screen, fits the scroll views and
 * loading screen to the screen's aspect ratio, and starts the slider. Each modal window (ask,
 * information, network error, gender, social, iOS notifications) sets a shared escape lock while
 * open and stores a callback that its button handler later invokes; Escape presses are ignored
 * while that lock is set. FillGenresList rebuilds one row per genre from template objects and
 * tracks the earliest locked weekly book in a timer that Update polls to refresh the countdown
 * text or request fresh data. Subscription changes that arrive before the first build are deferred
 * until FillGenresList runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuUIController : MonoBehaviour
{
	/// <summary>
	/// Cached in Init. Every method that reads GC needs Init to have run first.
	/// </summary>
	private GameController GC;

	public Transform MainCanvasTF;

	public GameObject TopBlockGO;
	public GameObject CanvasGO;
	public GameObject MainScreen;
	public GameObject LoadingScreen;
	public GameObject LightLoadingScreenGO;
	public GameObject SocialNetworksWindowGO;
	public Transform AskGenderWindow;

	public RectTransform InformationWindowRoot;
	public RectTransform AskWindowRoot;
	public RectTransform AskiOSNotificationsWindowRoot;

	public GameObject VideoAdRewardWindow;
	public Text VideoAdRewardWindowText;

	public Text LoadingScreenText;
	public Image LoadingScreenFillLine;

	public RectTransform MainScrollView_RTF;
	public RectTransform ShopScrollView_RTF;

	public RectTransform RateWindowAndroid;

	/// <summary>
	/// Slot 0 shows keys and slot 1 shows diamonds, so this array needs at least two entries.
	/// </summary>
	public Text[] CurrenciesValue;

	public ShopUIController			ShopUI;
	public VIPSubscriptionUIC		VIPUI;
	public PreBookUIController		PreBookUI;
	public SettingsUIScreen			SettingsUI;
	public MainDynamicSlider		SliderUI;
	public GameLoadingScreenUI		GameLoadingUI;
	public SponsorScreenUIC			SponsorUI;

	public RectTransform			NetworkErrorWindow;

	/// <summary>
	/// Set by ShowInternetErrorWindow and called with true only after a successful recheck. Cleared
	/// when the window closes.
	/// </summary>
	private Action<bool>		TryConnectionAgainHandler;
	/// <summary>
	/// Stops repeated taps from starting a second connection check while one is still running.
	/// </summary>
	private bool				DuringCheckingInternetConnection;
	/// <summary>
	/// True when the error window was opened with a retry handler. In that mode its button rechecks
	/// the connection instead of just closing the window.
	/// </summary>
	private bool				NoInternetWindowRepeatMode;
	private Action				CloseInformationWindowHandler;
	private Action<bool>		AskWindowHandler;
	/// <summary>
	/// Set by the first FillGenresList. Until then, UpdateSubscriptionState only raises
	/// DelayedUIUpdateSubscription.
	/// </summary>
	private bool				GenresListWasBuilt;
	private bool				DelayedUIUpdateSubscription;

	//  Main Screen
	public RectTransform		 GenreBlockRecent;
	/// <summary>
	/// Rows created by the last FillGenresList. The next build destroys them.
	/// </summary>
	private List<GameObject>	 GeneratedGenresLines;
	/// <summary>
	/// Copy of the first genre's book IDs from the last build.
	/// </summary>
	private List<string>		 GeneratedRecentList;
	/// <summary>
	/// Null when no weekly-updated book is locked behind a future update date.
	/// </summary>
	private UINearestBookTimer	 TrackingBookTimer;

	public Sprite[] BookCovers;

	/// <summary>
	/// Set by Adapt when height divided by width exceeds about 2.02. In that mode FillGenresList
	/// adds 28 units to the content height.
	/// </summary>
	public bool	iPhoneXMode;

	/// <summary>
	/// Call order matters. GC must be set before OpenMainScreen reads GC.DataC for the currency
	/// labels, and Adapt must resize the scroll views before SliderUI.Launch.
	/// </summary>
	public void Init()
	{
		GC			 = GameController.instance;

		TopBlockGO               .SetActiveRecursively(true);
		MainScreen               .SetActiveRecursively(true);
		
		OpenMainScreen();
		Adapt();
		SliderUI.Launch();
		UpdateTopBlockAccountType();

		// Format string used by SetLoadinScreenProgress, which passes the percent as its first
		// argument.
		LoadingProgressStrPattern = Localiz.G("LoadingProgress");
	}

	/// <summary>
	/// A single flag, not a counter. If two windows are open and either one closes, escape is
	/// unlocked.
	/// </summary>
	private bool	LockEscapeHandlerState = false;

	private void	LockEscapeHandler()
	{
		LockEscapeHandlerState = true;
	}

	private void	UnlockEscapeHandler()
	{
		LockEscapeHandlerState = false;
	}

	/// <summary>
	/// Separate from LoadingScreenIsOpened, so this overlay does not block Escape.
	/// </summary>
	public void	VisibleLightLoading(bool _state)
	{
		LightLoadingScreenGO.gameObject.SetActive(_state);
	}

	/// <summary>
	/// Example on 1080x2340: screen_deviation is 2.1667 and diff is 0.8205. A 1000-unit scroll view
	/// becomes about 1218.8 tall, and iPhone X mode is switched on. On 16:9, diff is 1 and nothing
	/// changes.
	/// </summary>
	private void	Adapt()
	{
		float	screen_deviation = (float)Screen.height / (float)Screen.width;

		//  Ratio of the 16:9 norm to the current screen ratio
		float	diff = 1.7777778f / screen_deviation;

		// The new height is the old height divided by diff. The content is shifted by half the
		// change so it stays centered in the resized view. When _ipad_except is true, 20 more
		// units are trimmed.
		Action<RectTransform, bool>		AdaptScrollView = delegate(RectTransform _sv, bool _ipad_except)
		{
			float	old_height = _sv.sizeDelta.y;
			float	new_height = old_height / diff;
			_sv.sizeDelta = new Vector2(_sv.sizeDelta.x, new_height + (_ipad_except ? -20f : 0f));

			HelpUI.ChildRTF(_sv.Find("Viewport"), "Content").anchoredPosition -= new Vector2(0, (old_height - new_height) / 2);
		};

		// diff above 1.25 means an aspect ratio below about 1.42, for example 4:3, where diff is
		// 1.333.
		AdaptScrollView(MainScrollView_RTF, diff > 1.25f);
		AdaptScrollView(ShopScrollView_RTF, false);

		// diff below 0.88 means height divided by width exceeds about 2.02.
		if (diff < 0.88f)
		{
			//  iPhone X hack
			((CanvasGO.transform.Find("TopBlock").Find("IphoneXWrapper")).gameObject.GetComponent<Image>()).enabled = true;
			// These three panels move down 45 units to clear the wrapper image enabled above.
			CanvasGO.transform.Find("StartScreen").localPosition -= new Vector3(0, 45, 0);
			CanvasGO.transform.Find("TopBlock").Find("Root").localPosition -= new Vector3(0, 45, 0);
			CanvasGO.transform.Find("ShopScreen").localPosition -= new Vector3(0, 45, 0);
			iPhoneXMode = true;
		}


		// diff is reused here against 4:3, so sc equals screen_deviation / 1.3333. On 16:9 the
		// loading screen scales by about 1.333.
		diff = 1.3333334f / screen_deviation;
		float	sc = 1f / diff;
		LoadingScreen.transform.localScale = new Vector3(sc, sc, sc);

		SponsorUI.Adapt();
		// Ratio relative to 16:9, which is 1.0 on a 16:9 screen.
		PreBookUI.Adapt(screen_deviation / 1.7777778f);
		VIPUI.Adapt(screen_deviation / 1.7777778f);

		// 1 is the top in ScrollRect's normalized position.
		StartCoroutine(ScrollToCR(1f));
	}

	/// <summary>
	/// When _notice_enabled is false, the small text is cleared rather than hidden. Escape stays
	/// locked until CloseAskGenderWindow runs.
	/// </summary>
	public void		OpenAskGenderWindow(bool _notice_enabled)
	{
		LockEscapeHandler();
		HelpUI.ChildTxt(AskGenderWindow, "Text").text = Localiz.G("AskGenderMainText");

		if (_notice_enabled)
			HelpUI.ChildTxt(AskGenderWindow, "SmallText").text = Localiz.G("AskGenderNoticeText");
		else
			HelpUI.ChildTxt(AskGenderWindow, "SmallText").text = String.Empty;

		HelpUI.ChildTxt(AskGenderWindow.Find("MaleButton"), "Text").text = Localiz.G("AskGenderMaleButton");
		HelpUI.ChildTxt(AskGenderWindow.Find("FemaleButton"), "Text").text = Localiz.G("AskGenderFemaleButton");

		AskGenderWindow.gameObject.SetActiveRecursively(true);
	}

	public void		CloseAskGenderWindow()
	{
		UnlockEscapeHandler();
		AskGenderWindow.gameObject.SetActiveRecursively(false);
	}

	IEnumerator		ScrollToCR(float _value)
	{
		// Waits for the end of the frame so the resized layout is in place before the scroll
		// position is set.
		yield return new WaitForEndOfFrame();

		MainScrollView_RTF.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = _value;
	}

	public void		UpdateTopBlockAccountType()
	{
		Image		img = (TopBlockGO.transform.Find("Root").Find("AccountTypeButton").gameObject.GetComponent<Image>());
		bool	subscription_state = ShopInfo.GetVIPSubscriptionState();

		// The sprite is loaded from Resources on every call, and the path depends on the
		// subscription state.
		img.sprite = ((Sprite)Resources.Load("UI/AccountTypes/" + (subscription_state ? "premium" : "free"), typeof(Sprite)));
	}

	public void		ShowSocialNetworksWindow()
	{
		LockEscapeHandler();
		HelpUI.ChildTxt(SocialNetworksWindowGO.transform, "Text").text = Localiz.G("SocialNetworkWindowText");
		SocialNetworksWindowGO.SetActiveRecursively(true);
	}

	public void		HideSocialNetworksWindow()
	{
		UnlockEscapeHandler();
		SocialNetworksWindowGO.SetActiveRecursively(false);
	}

	/// <summary>
	/// A null handler puts the window in close-only mode. Otherwise its button retries the
	/// connection check.
	/// </summary>
	public void		ShowInternetErrorWindow(Action<bool> _try_handler)
	{
		LockEscapeHandler();
		NetworkErrorWindow.gameObject.SetActiveRecursively(true);
		HelpUI.ChildTxt(NetworkErrorWindow, "Title").text			= Localiz.G("NoConnectionTitle");
		HelpUI.ChildTxt(NetworkErrorWindow, "Text").text			= Localiz.G("NoConnectionText");

		if (_try_handler != null)
		{
			NoInternetWindowRepeatMode = true;
			HelpUI.ChildTxt(NetworkErrorWindow.Find("Button"), "Text").text		= Localiz.G("NoConnectionButtonRepeat");
		}
		else
		{
			NoInternetWindowRepeatMode = false;
			HelpUI.ChildTxt(NetworkErrorWindow.Find("Button"), "Text").text		= Localiz.G("NoConnectionButtonClose");
		}

		TryConnectionAgainHandler = _try_handler;
	}

	/// <summary>
	/// In retry mode, a successful check calls the stored handler with true and then closes the
	/// window. A failed check restores the message and leaves the window open for another try. This
	/// path never passes false to the handler.
	/// </summary>
	public void	TryInternetAgainHandler()
	{
		SoundC.Play(GameSoundE.M_DefaultClick);

		if (NoInternetWindowRepeatMode == false)
		{
			CloseInternetErrorWindow();
			return;
		}

		if (DuringCheckingInternetConnection == true)
			return;

		HelpUI.ChildTxt(NetworkErrorWindow, "Text").text = Localiz.G("NoConnectionLoadingText");
		DuringCheckingInternetConnection = true;

		GameController.instance.ExternalC.LightCheckInternetWrapper(
			() => {
				DuringCheckingInternetConnection = false;
				if (TryConnectionAgainHandler != null)
					TryConnectionAgainHandler(true);
				CloseInternetErrorWindow();
			},
			() => {
				DuringCheckingInternetConnection = false;
				HelpUI.ChildTxt(NetworkErrorWindow, "Text").text = Localiz.G("NoConnectionText");
			}, true
		);
	}

	/// <summary>
	/// Clears the handler, so an earlier retry callback cannot fire after the window is closed.
	/// </summary>
	public void	CloseInternetErrorWindow()
	{
		UnlockEscapeHandler();
		NetworkErrorWindow.gameObject.SetActiveRecursively(false);
		TryConnectionAgainHandler		= null;
	}

	/// <summary>
	/// The result goes to GC whether the user chose to rate or chose later.
	/// </summary>
	public void OpenRateAndroidWindow()
	{
		OpenAskWindow(Localiz.G("RateWindowAndroidText"), (bool _result) => {
			if (_result)
				Application.OpenURL("market://details?id=com.example.app");

			GC.AndroidRateResult(_result);
		}, new string[] { Localiz.G("RateWindowButtonRate"), Localiz.G("RateWindowButtonLater") });
	}

	/// <summary>
	/// When _buttons_text is given it needs at least two entries: index 0 labels confirm and index
	/// 1 labels cancel. A new call replaces any pending handler.
	/// </summary>
	public void			OpenAskWindow(string _text, Action<bool> _handler, string[] _buttons_text = null)
	{
		LockEscapeHandler();
		AskWindowRoot.gameObject.SetActiveRecursively(true);
		HelpUI.ChildTxt(AskWindowRoot, "Text").text = _text;

		if (_buttons_text == null)
			_buttons_text = new string[] { Localiz.G("AskWindowYesButton"), Localiz.G("AskWindowNoButton") };
	
		HelpUI.ChildTxt(AskWindowRoot.Find("ConfirmButton"), "Text").text	= _buttons_text[0];
		HelpUI.ChildTxt(AskWindowRoot.Find("CancelButton"), "Text").text	= _buttons_text[1];

		AskWindowHandler = _handler;
	}

	public void			AskWindowYesHandler()
	{
		AskWindowGenericHandler(true);
	}

	public void			AskWindowNoHandler()
	{
		AskWindowGenericHandler(false);
	}

	/// <summary>
	/// The window is hidden only when a handler is set. It is hidden before the handler runs, so
	/// the handler can open another ask window. The handler is not cleared, so it stays until the
	/// next OpenAskWindow.
	/// </summary>
	private void		AskWindowGenericHandler(bool _result)
	{
		UnlockEscapeHandler();

		if (AskWindowHandler != null)
		{
			AskWindowRoot.gameObject.SetActive(false);
			AskWindowHandler(_result);
		}
	}

	/// <summary>
	/// The button labels are always the localized yes/no pair. The answer reaches GameController
	/// through the confirm and cancel handlers below.
	/// </summary>
	public void			OpeniOSAskNotificationsWindow(string _text)
	{
		LockEscapeHandler();
		AskiOSNotificationsWindowRoot.gameObject.SetActiveRecursively(true);
		HelpUI.ChildTxt(AskiOSNotificationsWindowRoot, "Text").text = _text;
		string[] _buttons_text			= new string[] { Localiz.G("AskWindowYesButton"), Localiz.G("AskWindowNoButton") };
		HelpUI.ChildTxt(AskiOSNotificationsWindowRoot.Find("ConfirmButton"), "Text").text	= _buttons_text[0];
		HelpUI.ChildTxt(AskiOSNotificationsWindowRoot.Find("CancelButton"), "Text").text	= _buttons_text[1];
	}

	public void			iOSAskNotificationConfirmHandler()
	{
		// Closing first means escape is already unlocked when GameController handles the answer.
		CloseiOSAskNotificationsWindow();
		GameController.instance.AskiOSPushNotificationsHandler(true);
	}

	public void			iOSAskNotificationCancelHandler()
	{
		CloseiOSAskNotificationsWindow();
		GameController.instance.AskiOSPushNotificationsHandler(false);
	}

	public void			CloseiOSAskNotificationsWindow()
	{
		UnlockEscapeHandler();
		AskiOSNotificationsWindowRoot.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// A null or empty button text falls back to the localized default. The close handler runs only
	/// through the big button.
	/// </summary>
	public void			OpenInformationWindow(string _text, string _close_button_txt = "", Action _close_handler = null)
	{
		LockEscapeHandler();
		InformationWindowRoot.gameObject.SetActiveRecursively(true);
		HelpUI.ChildTxt(InformationWindowRoot, "Text").text = _text;
		if (String.IsNullOrEmpty(_close_button_txt) == true)
			_close_button_txt = Localiz.G("InformationWindowClose");
		HelpUI.ChildTxt(InformationWindowRoot.Find("CloseButtonBig"), "Text").text			= _close_button_txt;
		CloseInformationWindowHandler = _close_handler;
	}

	/// <summary>
	/// This neither runs nor clears CloseInformationWindowHandler, so a stored handler stays until
	/// the next OpenInformationWindow replaces it.
	/// </summary>
	public void			CloseInformationWindowBySmallButton()
	{
		UnlockEscapeHandler();
		InformationWindowRoot.gameObject.SetActiveRecursively(false);
		SoundC.Play(GameSoundE.M_CloseOrReturnClick);
	}

	/// <summary>
	/// The handler is cleared after it is called. A handler stored by a new OpenInformationWindow
	/// inside that call is therefore cleared too.
	/// </summary>
	public void			CloseInformationWindowByBigButton()
	{
		UnlockEscapeHandler();
		SoundC.Play(GameSoundE.M_DefaultClick);
		InformationWindowRoot.gameObject.SetActiveRecursively(false);
		if (CloseInformationWindowHandler != null)
		{
			CloseInformationWindowHandler();
			CloseInformationWindowHandler = null;
		}
	}

	public void			OpenDowloadBundleError(string _error, Action _close_handler)
	{
		// The error text goes on its own line as red, size-18 rich text. The empty button text
		// selects the default close label.
		OpenInformationWindow(Localiz.G("DownloadBundleErrorMsg") + "\n<color=red><size=18>" + _error + "</size></color>", String.Empty, _close_handler);
	}

	/// <summary>
	/// Sizes the content to 260 units plus 320 per genre, with 28 more in iPhone X mode. Three
	/// genres give 1220. The footer sits at -556 - 320*(n-1), so three genres put it at -1196.
	/// </summary>
	public void		FillGenresList(ServerGenreData[] _genres)
	{
		// Rows from the previous build are destroyed before new ones are made.
		if (GeneratedGenresLines != null)
			for (int i = 0; i < GeneratedGenresLines.Count; ++i)
				Destroy(GeneratedGenresLines[i]);

		RectTransform	content_rtf = HelpUI.ChildRTF(MainScrollView_RTF.Find("Viewport"), "Content");
		RectTransform	footer_rtf	= HelpUI.ChildRTF(content_rtf, "Footer");

		Vector2		sz = content_rtf.sizeDelta;
		float	old_y = sz.y;
		sz.y = 260 + (iPhoneXMode ? 28 : 0) + 320 * _genres.Length;
		content_rtf.sizeDelta = sz;

		Vector2		anchored_pos = footer_rtf.anchoredPosition;
		anchored_pos.y = -556 - 320 * (_genres.Length - 1);
		footer_rtf.anchoredPosition = anchored_pos;

		//  Fill genre blocks with book covers
		GeneratedGenresLines				= new List<GameObject>();

		// The template is made active so its duplicates start active. It is hidden again after the
		// loop.
		GenreBlockRecent.gameObject.SetActive(true);

		bool		subscription_state = ShopInfo.GetVIPSubscriptionState();

		Text		locked_next_book_text = null;
		DateTime	locked_next_book_datetime = DateTime.MinValue;
		// An empty ID means no locked weekly book has been found yet.
		string		locked_next_book_bookid = string.Empty;

		Sprite		new_book_soon_border = ((Sprite)Resources.Load("UI/NewBookSoon", typeof(Sprite)));
		string		new_book_label_text = LocalizController.instance.GetGeneralDictString("BookNewLabel").ToUpper();
		string		upd_book_label_text = LocalizController.instance.GetGeneralDictString("BookUpdWeeklyLabel").ToUpper();
		

		for (int i = 0; i < _genres.Length; ++i)
		{
			string	genre_name = _genres[i].ID;

			// Each row is a copy of GenreBlockRecent, moved down by the template's height times
			// its index.
			RectTransform			category_rtf = HelpUI.DuplicateTF(GenreBlockRecent);
			UICategoryPattern		pattern_ui = category_rtf.gameObject.GetComponent<UICategoryPattern>();
			GeneratedGenresLines.Add(category_rtf.gameObject);

			// The strip is 200 units wide per book, and blocks are placed 206 apart. With 4 books
			// the width is 800 and the pattern shifts left by 200.
			float	new_sz_x = 200 * _genres[i].Books.Count;
			RectTransform	rtf2 = pattern_ui.ContentRTF;
			rtf2.sizeDelta = new Vector2(new_sz_x, rtf2.sizeDelta.y);

			RectTransform	pattern_rtf = pattern_ui.BookPatternRTF;
			pattern_rtf.anchoredPosition -= new Vector2((new_sz_x - 400) / 2, 0);

			category_rtf.anchoredPosition -= new Vector2(0, GenreBlockRecent.sizeDelta.y * i);

			 
			// A header sprite found by genre ID means a localized name is used. Otherwise
			// server-provided genre data is tried. Failing that, an update-the-game message is
			// shown with no background.
			Sprite		bckg_sprite = ((Sprite)Resources.Load("UI/GenresHeaders/" + genre_name, typeof(Sprite)));
			Image		bckg_img = pattern_ui.TitleBckgImg;
			string		label_text = String.Empty;

			if (bckg_sprite != null)
			{
				label_text	= LocalizController.instance.GetGeneralDictString("GenreName_" + genre_name);
			}
			else
			{
				NewGenreData	new_genre = GameController.instance.ServerM.IsNewGenreExist(genre_name);

				//  If this genre is exist and supported but not locale with localization file
				if (new_genre != null)
				{
					label_text	= new_genre.Name;
					bckg_sprite = new_genre.BckgSprite;
				}
				//  If genere is not supported in this version
				else
				{
					label_text	= Localiz.G("UpdateGameToSeeNewCategoryText");
				}
			}

			pattern_ui.TitleLabel.text = label_text;

			//  Place bckg-sprite into category panel if it's exist
			if (bckg_sprite != null)
			{
				bckg_img.enabled = true;
				bckg_img.sprite	= bckg_sprite;
			}
			else
			{
				bckg_img.enabled = false;
			}

			// Only the first genre's book list is recorded here.
			if (i == 0)
				GeneratedRecentList = new List<string>(_genres[i].Books.ToArray());

			for (int j = 0; j < _genres[i].Books.Count; ++j)
			{
				string	book_id = _genres[i].Books[j];

				RectTransform			pattern_block_rtf = HelpUI.DuplicateTF(pattern_rtf);
				PressBookAnim			pattern_block_ui = pattern_block_rtf.gameObject.GetComponent<PressBookAnim>();

				pattern_block_rtf.anchoredPosition += new Vector2(206 * j, 0);
					
				RectTransform		updateweekly_block = pattern_block_ui.UpdatesWeeklyBlockTF;
				RectTransform		finish_block = pattern_block_ui.FinishMarkBlockTF;
				RectTransform		lock_vip_block = pattern_block_ui.LockVIPBlockTF;
				RectTransform		lock_regular_block = pattern_block_ui.LockRegularBlockTF;
				RectTransform		new_block = pattern_block_ui.NewBlockTF;

				Text				progress_label = pattern_block_ui.ProgressLabel;
				Image				cover_img = pattern_block_ui.CoverImg;

				// This ID marks a placeholder slot, not a real book.
				if (book_id != "NewBookSoon")
				{
					AvailableBookInfo		book_info = GC.ServerM.getBookInfoByID(book_id);

					new_block.gameObject.SetActiveRecursively(book_info.New);
					if (book_info.New)
						pattern_block_ui.NewLabel.text = new_book_label_text;

					if (book_info.UpdatesWeekly)
						pattern_block_ui.UpdWeeklyLabel.text = upd_book_label_text;

					int		current_chapter = GC.DataC.GetCurrentChapterInBook(book_id);

					// The weekly-update badge shows only while the reader is below chapter 12.
					updateweekly_block.gameObject.SetActiveRecursively(book_info.UpdatesWeekly && current_chapter < 12);
					finish_block.gameObject.SetActiveRecursively(GC.DataC.IsBookFinished(book_id));

					// server_progress counts chapters available at the current subscription state.
					// server_progress_full counts those available to a subscriber.
					int		server_progress		= book_info.Profile.GetAvailableChaptersCount(subscription_state);
					int		server_progress_full	= book_info.Profile.GetAvailableChaptersCount(true);

					// Example: server_progress 8, server_progress_full 10 and current chapter 10
					// set the flag, which pushes the next unlock date 7 days later.
					bool	hold_six_days = false;
					if (current_chapter > server_progress && current_chapter >= server_progress_full)
						hold_six_days = true;
				
					// A lock is shown once the reader has reached the available chapters. The VIP
					// lock shows only below chapter 12, and the regular lock shows whenever the
					// user is not subscribed.
					if (book_info.UpdatesWeekly && current_chapter >= server_progress)
					{
						lock_vip_block.gameObject.SetActiveRecursively(subscription_state && current_chapter < 12);
						lock_regular_block.gameObject.SetActiveRecursively(!subscription_state);

						DateTime	date_time = book_info.Profile.GetNextUpdateDate(subscription_state);
						if (hold_six_days)
							date_time = date_time.AddDays(7);
						string		locked_timer_string = LocalizController.instance.GetLocalizedBookUpdateTimer(date_time, false);

						Text		text_comp = HelpUI.ChildTxt(subscription_state ? lock_vip_block : lock_regular_block, "Text");
						text_comp.text = locked_timer_string;

						// Keeps the earliest unlock date across all rows. If that date has already
						// passed, its label switches to the localized five-minutes text.
						if (locked_next_book_bookid == string.Empty || date_time.Ticks < locked_next_book_datetime.Ticks)
						{
							locked_next_book_bookid = book_id;
							locked_next_book_datetime = date_time;
							locked_next_book_text = text_comp;

							if (locked_next_book_datetime.Ticks <= DateTime.Now.Ticks)
								locked_next_book_text.text = Localiz.G("FiveMinutesLabel");
						}
					}
					else
					{
						lock_vip_block.gameObject.SetActive(false);
						lock_regular_block.gameObject.SetActive(false);
					}

					// For example "3/10": the current chapter over the subscriber chapter count.
					string		progress_string = current_chapter.ToString() + "/" + server_progress_full.ToString();

					progress_label.text = progress_string;
					cover_img.sprite = book_info.PreviewInfo.GetPreviewCover();

					//  Openning book from mainscreen
					pattern_block_ui.SetOpenHandler(() => {
						OpenCurrentBook(book_id);
					});
				}
				//  Placeholder for an upcoming book
				else
				{
					// Placeholders hide every badge and the cover, show the coming-soon border,
					// and get no open handler.
					Image		coming_soon_border_img = pattern_block_ui.BorderImg;
					coming_soon_border_img.sprite = new_book_soon_border;

					progress_label.text = String.Empty;
					new_block.gameObject.SetActive(false);
					updateweekly_block.gameObject.SetActive(false);
					finish_block.gameObject.SetActive(false);
					lock_regular_block.gameObject.SetActive(false);
					lock_vip_block.gameObject.SetActive(false);

					cover_img.gameObject.SetActive(false);
					coming_soon_border_img.gameObject.SetActive(true);

					//  Disabling animation in this bookblock
					pattern_block_ui.enabled = false;
				}
			}

			// The template pattern inside this row is removed once its copies exist.
			Destroy(pattern_rtf.gameObject);
		}

		if (locked_next_book_bookid != String.Empty)
		{
			// The countdown starts at 300 seconds before Update first checks the unlock time.
			TrackingBookTimer = new UINearestBookTimer();

			TrackingBookTimer.TxtComp = locked_next_book_text;
			TrackingBookTimer.CheckTimer = 300f;
			TrackingBookTimer.UpdateTime = locked_next_book_datetime;
		}
		else
		{
			TrackingBookTimer = null;
		}

		GenreBlockRecent.gameObject.SetActive(false);

		// A subscription change that arrived before the first build is applied now. That call
		// rebuilds the list once more.
		GenresListWasBuilt = true;
		if (DelayedUIUpdateSubscription)
		{
			DelayedUIUpdateSubscription = false;
			UpdateSubscriptionState(ShopInfo.GetVIPSubscriptionState());
		}
	}

	/// <summary>
	/// Once the list exists, this refreshes the badge and the slider, rebuilds the genres, and
	/// reloads the pre-book screen if it is open. The state shown is read from ShopInfo.
	/// </summary>
	public void		UpdateSubscriptionState(bool _state)
	{
		if (GenresListWasBuilt == false)
		{
			DelayedUIUpdateSubscription = true;
			return;
		}

		UpdateTopBlockAccountType();
		SliderUI.Launch();
		FillGenresList(GC.ServerM.GetGenresList().ToArray());
		if (PreBookUI.isOpened() == true)
			PreBookUI.Reload();
	}

	public void		CloseVideoAdRewardWindow()
	{
		VideoAdRewardWindow.SetActive(false);
	}

	/// <summary>
	/// Every 300 seconds the timer computes the seconds left until UpdateTime. If time remains, it
	/// refreshes the text. At exactly zero, it requests new data, or waits while a book is open.
	/// Below zero, it refreshes the text and rechecks after 120 seconds.
	/// </summary>
	public void Update()
	{
		if (TrackingBookTimer != null)
		{
			//  Waiting for closing book
			if (TrackingBookTimer.WaitingUserExitBook == true)
			{
				// CheckTimer is still at or below zero, so the check runs again on the first frame
				// after the book closes.
				if (GC.BookC.IsOpeningRightNow == false)
					TrackingBookTimer.WaitingUserExitBook = false;
			}
			else
			{
				TrackingBookTimer.CheckTimer -= Time.deltaTime;

				if (TrackingBookTimer.CheckTimer <= 0)
				{
					int		sec = TimersController.Instance.GetLocalDiffInSeconds(TrackingBookTimer.UpdateTime.Ticks, false, true);

					if (sec > 0)
					{
						if (TrackingBookTimer.TxtComp != null)
						{
							TrackingBookTimer.TxtComp.text = LocalizController.instance.GetLocalizedBookUpdateTimer(TrackingBookTimer.UpdateTime, false);
							Debug.Log("!!! lock timer text updated" + sec);
						}

						TrackingBookTimer.CheckTimer = 300f;
					}
					else if (sec == 0)
					{
						if (GC.BookC.IsOpeningRightNow == true)
						{
							Debug.Log("!!! WaitingUserExitBook");
							TrackingBookTimer.WaitingUserExitBook = true;
						}
						else
						{
							GC.UpdateJSONInfo();
							TrackingBookTimer.CheckTimer = 300f;
						}
					}
					else
					{
						TrackingBookTimer.TxtComp.text = LocalizController.instance.GetLocalizedBookUpdateTimer(TrackingBookTimer.UpdateTime, false);
						TrackingBookTimer.CheckTimer = 120f;
					}
				}
			}
		}

		// Escape is polled every frame after the timer step.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			EscapeHandler();
		}
	}

	/// <summary>
	/// When called after a book closes, the list is rebuilt unless the timer is waiting for that
	/// exit. In that case Update performs the pending data request instead.
	/// </summary>
	public void		OpenMainScreen(bool _after_closing_book = false)
	{
		TopBlockGO.SetActive(true);
		MainScreen.SetActive(true);
		UpdateTopBlockCurrencies();

		if (_after_closing_book == true && TrackingBookTimer != null && TrackingBookTimer.WaitingUserExitBook == true)
			return;

		if (_after_closing_book == true)
		{
			FillGenresList(GC.ServerM.GetGenresList().ToArray());
		}
	}

	/// <summary>
	/// Needs GC, so Init must have run before the first call.
	/// </summary>
	public void		UpdateTopBlockCurrencies()
	{
		CurrenciesValue[0].text = GC.DataC.Keys.ToString();
		CurrenciesValue[1].text = GC.DataC.Diamonds.ToString();
	}

	public void		HideMainScreen()
	{
		TopBlockGO.SetActive(false);
		MainScreen.SetActive(false);
	}

	/// <summary>
	/// The menu path requires a connectivity check and marks the shop as opened from the menu. A
	/// failed check shows an information window instead.
	/// </summary>
	public void		OpenShopScreen(bool _diamonds)
	{
		GameController.instance.ExternalC.LightCheckInternetWrapper(() => {
			GC.DataC.Data.Stats.LastShopOpeningWasFromMenu = true;
			ShopUI.Open(_diamonds);
		},
			() => {
				GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("NeedInternetForThisActionText"));
		}, true
		);
	}

	/// <summary>
	/// The story path skips the connectivity check and marks the opening as not from the menu.
	/// </summary>
	public void		OpenShopScreenFromStory(bool _diamonds)
	{
		GC.DataC.Data.Stats.LastShopOpeningWasFromMenu = false;
		ShopUI.Open(_diamonds);
	}

	public void		OpenSettingsScreen()
	{
		SoundC.Play(GameSoundE.M_DefaultClick);
		SettingsUI.Open();
	}

	public void		CloseShopScreen()
	{
		ShopUI.Close();
	}

	public void		OpenCurrentBook(string _id)
	{
		AvailableBookInfo		bookinfo = GameController.instance.ServerM.getBookInfoByID(_id);
		// Books not ready for this client version show the update-required message instead of the
		// pre-book screen.
		if (bookinfo.IsReadyForThisClientVersion == true)
		{
			SoundC.Play(GameSoundE.M_OpenPreBookWindowClick);
			PreBookUI.Open(_id, false);
		}
		else
		{
			ShowOutdatedClientVersion();
		}
	}

	public void	ShowOutdatedClientVersion()
	{
		OpenInformationWindow(Localiz.G("NeedLastGameVersion"));
	}

	//  Loading screen

	private string		LoadingProgressStrPattern;

	public void		ShowLoadingScreen(string _uid)
	{
		// The flag is set before activation, so Escape is ignored from this point on.
		LoadingScreenIsOpened							= true;
		LoadingScreen.SetActiveRecursively(				true);
		((LoadingScreen.transform.Find("Cover")).gameObject.GetComponent<Image>()).sprite		= GC.ServerM.getBookInfoByID(_uid).PreviewInfo.GetPreviewCover();
	}

	public void		SetLoadinScreenProgress(int _percent)
	{
		LoadingScreenText.text			= string.Format(LoadingProgressStrPattern, _percent);
		// The percent maps to a 0-1 fill. For example, 45 gives 0.45.
		LoadingScreenFillLine.fillAmount	= _percent / 100f;
	}

	public void		HideLoadingScreen()
	{
		LoadingScreenIsOpened			= false;
		LoadingScreen.SetActiveRecursively(false);
		// The queued callback runs once. It is cleared after the call, so a callback queued from
		// inside it is dropped.
		if (FuncWaitingForLoadingFinish != null)
		{
			FuncWaitingForLoadingFinish();
			FuncWaitingForLoadingFinish = null;
		}
	}

	public bool		isLoadingScreenOpened()
	{
		return LoadingScreenIsOpened;
	}

	//----//

	private bool		LoadingScreenIsOpened = false;
	private Action		FuncWaitingForLoadingFinish = null;

	/// <summary>
	/// Replaces any callback still waiting for the loading screen to close.
	/// </summary>
	public void		SetEndLoadingFunc(Action _handler)
	{
		FuncWaitingForLoadingFinish = _handler;
	}

	public void		OpenVIPPanelFromProfileButton()
	{
		// Does nothing for current subscribers.
		if (ShopInfo.GetVIPSubscriptionState() == true)
			return;

		SoundC.Play(GameSoundE.M_DefaultClick);
		VIPUI.Open(EVIPWindowReferer.MainScreen);
	}

	public void		OpenVKPageFromRewardWindow()
	{
		OpenVKPageFromFooter();
		// After 0.2 seconds the window is hidden and the reward is granted. This happens whether
		// or not the page actually opened.
		StartCoroutine(GC.DelaySmth(() => {
			HideSocialNetworksWindow();
			GC.GiveRewardForSocialNetworks();
		}, 0.2f));
	}

	public void		OpenFBPageFromRewardWindow()
	{
		OpenFBPageFromFooter();
		StartCoroutine(GC.DelaySmth(() => {
			HideSocialNetworksWindow();
			GC.GiveRewardForSocialNetworks();
		}, 0.2f));
	}

	public void		OpenVKPageFromFooter()
	{
		Application.OpenURL("https://vk.com/examplegroup");
	}

	public void		OpenFBPageFromFooter()
	{
		Application.OpenURL("https://www.facebook.com/ExamplePage");
	}

	public void		EscapeHandler()
	{
		// Escape is ignored while loading, game-loading or sponsor screens are open, and while any
		// modal window holds the lock.
		if (isLoadingScreenOpened() == true || GameLoadingUI.isOpened() == true || SponsorUI.isOpened() == true || LockEscapeHandlerState == true)
			return;

		// Only the first open screen in this priority order is closed.
		if (VIPUI.isOpened() == true)
			VIPUI.Close();
		else if (ShopUI.isOpened() == true)
			ShopUI.Close();
		else if (SettingsUI.isOpened() == true)
			SettingsUI.Close();
		else if (GC.BookC.IsOpeningRightNow == true || GC.BookC.UIC.BookUI.IsOfferWindowShowed() == true)
		{
			// The book can hold its own escape lock. An offer window is closed before the book is.
			if (GC.BookC.GetLockEscapeHandlerState() == false)
			{
				if (GC.BookC.UIC.BookUI.IsOfferWindowShowed() == true)
					GC.BookC.UIC.BookUI.CloseOfferWindow();
				else
				{
					GC.BookC.UIC.BookUI.HideEndChapterWindow();
					GC.BookC.CloseBook(true);
				}
			}
		}
		else if (PreBookUI.isOpened() == true)
		{
			PreBookUI.Close();
		}
		else
		{
			// The fallback is an exit confirmation. Application.Quit has no effect in the editor.
			OpenAskWindow(Localiz.G("GameExitConfirmation"), (bool result) =>
			{
				if (result == true)
				{
					Application.Quit();
					Debug.Log("quit!");
				}
			});

			return;
		}
	}
}
