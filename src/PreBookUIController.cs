/*
 * Shows a book's preview window and turns its read button into either continuing the chapter in
 * progress or loading, and paying for, the next one. Open records the book and whether the player
 * came from inside a book, then Fill redraws the window from the server's book info and the saved
 * progress; Reload repeats that only while the window is open. Both reading paths go through
 * LoadBookAndChapter, which loads the book and then its chapter behind the loading screen and
 * hands over to OpenBook, while load errors go to LoadingErrorHandler. Init must run first, since
 * it sets GC, which the filling and loading methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

//  Book preview window and the loading of a book: the next chapter (paid with a key, or with diamonds
//  in books unlocking for diamonds) or the chapter in progress, then BookController.OpenBook

public class PreBookUIController : MonoBehaviour
{
	public GameObject	WindowGO;
	public string		LastOpenedBook;

	private GameController	GC;
	private bool			isOpenedState = false;
	private bool			FromBook;

	public void Init()
	{
		GC = GameController.instance;

		if (WindowGO == null)
			WindowGO = transform.Find("Window").gameObject;

		gameObject.SetActive(false);
		isOpenedState = false;
	}

	public void Adapt(float _ratio)
	{
		// A ratio above 1 shrinks the window by its inverse, 1.25 giving 0.8; at or below 1 the
		// scale stays 1.
		float	sc = _ratio > 1f ? 1f / _ratio : 1f;
		WindowGO.transform.localScale = new Vector3(sc, sc, sc);
	}

	public void Open(string _book_id, bool _from_book)
	{
		LastOpenedBook	= _book_id;
		FromBook		= _from_book;

		gameObject.SetActive(true);
		WindowGO.SetActive(true);
		isOpenedState = true;

		Fill();
	}

	public void Reload()
	{
		if (isOpenedState)
			Fill();
	}

	public void Close()
	{
		SoundC.Play(GameSoundE.M_CloseOrReturnClick);
		Hide();
	}

	private void Hide()
	{
		gameObject.SetActive(false);
		isOpenedState = false;
	}

	public bool isOpened()
	{
		return isOpenedState;
	}

	private void Fill()
	{
		string				book_id = LastOpenedBook;
		AvailableBookInfo	book_info = GC.ServerM.getBookInfoByID(book_id);
		BookLoadData		book_data = GC.DataC.GetBookData(book_id);
		StorySnapshot		snapshot = book_data.GetSnapshot(ESnapshotType.LastDialogPhrase);
		Transform			window_tf = WindowGO.transform;
		bool				subscription_state = ShopInfo.GetVIPSubscriptionState();

		// A book with no snapshot yet counts as chapter index 0.
		int		chapter_ind = (snapshot != null) ? snapshot.CurrentChapterIndex : 0;

		HelpUI.ChildImg(window_tf, "Cover").sprite		= book_info.PreviewInfo.GetPreviewCover();
		HelpUI.ChildTxt(window_tf, "Name").text			= GC.LocalizC.GetBookName(book_id);
		HelpUI.ChildTxt(window_tf, "Description").text	= GC.LocalizC.GetBookDescription(book_id);
		HelpUI.ChildTxt(window_tf, "ChapterDescription").text = GC.LocalizC.GetBookChapterDescription(book_id, chapter_ind);
		// The total counts the chapters available with the subscription, true, whatever the
		// player's own state; three chapters passed of ten shows 3/10.
		HelpUI.ChildTxt(window_tf, "Progress").text		= GC.DataC.GetCurrentChapterInBook(book_id).ToString() + "/" + book_info.Profile.GetAvailableChaptersCount(true).ToString();

		Transform	read_button = window_tf.Find("ReadButton");

		// A finished book with no paid chapter waiting has no read button at all.
		if (book_data.Finished && !book_data.WasCurrentChapterPaid)
		{
			read_button.gameObject.SetActive(false);
			return;
		}

		string		label;
		if (book_data.WasCurrentChapterPaid)
		{
			label = GC.LocalizC.GetGeneralDictString("PreBookContinueButton");
		}
		else if (snapshot != null && chapter_ind + 1 > book_info.Profile.GetAvailableChaptersCount(subscription_state))
		{
			DateTime	update_date = book_info.Profile.GetNextUpdateDate(subscription_state);
			label = (update_date > DateTime.Now) ? GC.LocalizC.GetLocalizedBookUpdateTimer(update_date, true) : String.Empty;
		}
		else
		{
			label = GC.LocalizC.GetGeneralDictString("PreBookReadButton");
		}

		read_button.gameObject.SetActive(true);
		HelpUI.ChildTxt(read_button, "Text").text = label;
	}

	#region Buttons

	//  Chapter in progress: continue. A new book: its first chapter is free. Otherwise the next chapter
	//  costs a key (or the book's diamonds), when it is already released
	public void ReadButtonHandler()
	{
		SoundC.Play(GameSoundE.M_DefaultClick);

		string				book_id = LastOpenedBook;
		AvailableBookInfo	book_info = GC.ServerM.getBookInfoByID(book_id);
		BookLoadData		book_data = GC.DataC.GetBookData(book_id);
		StorySnapshot		snapshot = book_data.GetSnapshot(ESnapshotType.LastDialogPhrase);

		if (book_data.WasCurrentChapterPaid)
		{
			ContinueHandler(0f);
			return;
		}

		// No snapshot means the book was never opened, so its first chapter loads free.
		if (snapshot == null)
		{
			LoadNextChapter(true);
			return;
		}

		if (book_data.Finished)
			return;

		bool	subscription_state = ShopInfo.GetVIPSubscriptionState();
		// Beyond the released chapters a non-subscriber is offered VIP; a subscriber just waits.
		if (snapshot.CurrentChapterIndex + 1 > book_info.Profile.GetAvailableChaptersCount(subscription_state))
		{
			if (!subscription_state)
				GC.MenuUI.VIPUI.Open(EVIPWindowReferer.MainScreen);
			return;
		}

		// Only key books are checked here; diamond books are checked in LoadNextChapter.
		if (!book_info.UnlockingForDiamonds && (int)GC.DataC.Keys < 1)
		{
			GC.MenuUI.OpenShopScreen(false);
			return;
		}

		LoadNextChapter(false);
	}

	#endregion

	#region Loading

	public void ContinueHandler(float _delay)
	{
		// The delay runs as a coroutine on GC, not on this object, whose GameObject Hide
		// deactivates.
		GC.StartCoroutine(GC.DelaySmth(ContinueBook, _delay));
	}

	private void ContinueBook()
	{
		string	book_id = LastOpenedBook;

		//  The book is still in memory since the player left it
		if (GC.BookC.BookID == book_id && GC.BundlesC.IsBookLoaded())
		{
			// Reuses the chapter number BookController reports instead of the saved one.
			OpenBook(book_id, true, GC.BookC.GetCurrentChapterN());
			return;
		}

		// The chapter number is the saved index plus one: index 2 loads chapter 3.
		int		chapter_n = GetSavedChapterIndex(book_id) + 1;

		LoadBookAndChapter(book_id, chapter_n, true, () => {
			OpenBook(book_id, true, chapter_n);
		});
	}

	//  _free: first story, crash recovery, first story not started yet; otherwise the chapter is paid here
	public void LoadNextChapter(bool _free)
	{
		string				book_id = LastOpenedBook;
		AvailableBookInfo	book_info = GC.ServerM.getBookInfoByID(book_id);

		// Short of diamonds: from inside a book the main screen opens first, then the diamonds
		// shop.
		if (!_free && book_info.UnlockingForDiamonds && (int)GC.DataC.Diamonds < book_info.DiamondsForUnlock)
		{
			if (FromBook)
				GC.MenuUI.OpenMainScreen(true);
			GC.MenuUI.OpenShopScreen(true);
			return;
		}

		int		chapter_n = GetSavedChapterIndex(book_id) + 1;

		LoadBookAndChapter(book_id, chapter_n, false, () => {
			// Payment and the paid flag wait until the chapter's loaded callback runs, and a free
			// load skips PayForChapter.
			if (!_free)
				PayForChapter(book_info);

			BookLoadData	book_data = GC.DataC.GetBookData(book_id);
			// WasCurrentChapterPaid sends the next read press to ContinueHandler rather than
			// paying again; SetBookData saves it.
			book_data.WasCurrentChapterPaid			= true;
			book_data.NeedToInitializeNewChapter	= true;
			GC.DataC.SetBookData(book_id, book_data);

			OpenBook(book_id, false, chapter_n);
		});
	}

	private void PayForChapter(AvailableBookInfo _book_info)
	{
		// Diamond books cost DiamondsForUnlock diamonds, any other book one key, after which the
		// keys controller is told the new count.
		if (_book_info.UnlockingForDiamonds)
		{
			GC.DataC.ChangeCurrencies(-_book_info.DiamondsForUnlock, 0, true);
		}
		else
		{
			GC.DataC.ChangeCurrencies(0, -1, true);
			KeysController.Instance.CheckKeysCount(GC.DataC.Keys);
		}

		GC.MenuUI.UpdateTopBlockCurrencies();
	}

	private int GetSavedChapterIndex(string _book_id)
	{
		StorySnapshot	snapshot = GC.DataC.GetBookData(_book_id).GetSnapshot(ESnapshotType.LastDialogPhrase);
		return (snapshot != null) ? snapshot.CurrentChapterIndex : 0;
	}

	private void LoadBookAndChapter(string _book_id, int _chapter_n, bool _continue, Action _loaded_handler)
	{
		MenuUIController	menu_ui = GC.MenuUI;

		menu_ui.ShowLoadingScreen(_book_id);
		menu_ui.SetLoadinScreenProgress(0);

		GC.BundlesC.LoadBook(_book_id, _continue, (bool _book_result) => {
			GC.BundlesC.LoadChapter(_chapter_n, _continue, (bool _chapter_result) => {
				_loaded_handler();
			}, (float _progress) => {
				// The book fills 0 to 50 percent and the chapter 50 to 100: chapter progress 0.3
				// shows 50 + 15 = 65.
				menu_ui.SetLoadinScreenProgress(50 + Mathf.RoundToInt(_progress * 50f));
			}, LoadingErrorHandler);
		}, (float _progress) => {
			menu_ui.SetLoadinScreenProgress(Mathf.RoundToInt(_progress * 50f));
		}, LoadingErrorHandler);
	}

	private void LoadingErrorHandler(string _error)
	{
		GC.MenuUI.HideLoadingScreen();
		// A failure from inside a book returns to the main screen before the error window opens.
		if (FromBook)
			GC.MenuUI.OpenMainScreen(true);
		GC.MenuUI.OpenDowloadBundleError(_error, null);
	}

	private void OpenBook(string _book_id, bool _continue, int _chapter_n)
	{
		GC.MenuUI.HideLoadingScreen();
		GC.MenuUI.HideMainScreen();
		// Hide skips the close sound that Close plays.
		Hide();

		try
		{
			GC.BookC.OpenBook(_book_id, _continue);
		}
		catch (Exception e)
		{
			// An exception while opening goes to BookLoadSolver with the chapter number that was
			// being opened.
			Debug.LogError("OpenBook failed: " + e);
			BookLoadSolver.Activate(_book_id, new LoadBookException(_book_id, _chapter_n, string.Empty, LoadBookExceptionTypeE.FailBookLoading, e));
		}
	}

	#endregion

	//  The book is opened invisibly: only its offer window shows over the menu
	public void OpenOfferWindowFromSlider(string _book_id)
	{
		GC.MenuUI.VisibleLightLoading(true);
		// The offer path loads the book only, with no chapter and no progress shown; the error
		// handler undoes all three settings made before the load.
		BookController.SetInvisibleModeState(true);
		GC.BookC.SetDelayedOfferMode(DelayedOpenOfferModeE.ShowOfferWindowAfterBookOpening);

		GC.BundlesC.LoadBook(_book_id, true, (bool _result) => {
			GC.BookC.OpenBook(_book_id, true);
		}, (float _progress) => {
		}, (string _error) => {
			GC.MenuUI.VisibleLightLoading(false);
			BookController.SetInvisibleModeState(false);
			GC.BookC.SetDelayedOfferMode(DelayedOpenOfferModeE.None);
			GC.MenuUI.OpenDowloadBundleError(_error, null);
		});
	}
}
