/*
 * Runs the reading of one interactive story. The flow player pauses on each story object, and
 * OnFlowPlayerPaused handles it by type: it shows dialogue, applies instructions, evaluates
 * conditions, follows jumps or switches subchapters, then resumes playback on a branch index.
 * Progress is kept as StorySnapshot records in the book's load data: last phrase, chapter start
 * and checkpoint. LoadSnapshot restores chapter, location, music and variables from one of them.
 * Choices are built from the branch list that arrives through OnBranchesUpdated and are resolved
 * by ChooseChoiceEntryHandler, with a timed random pick in Update and a wardrobe variant. Init
 * must run before OpenBook, and a static invisible mode opens a book only to show an offer,
 * without saving or handling dialogue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using Newtonsoft.Json;

public class BookController : MonoBehaviour
{
	/// <summary>
	/// OpenBook compares this with the requested id to pick the opening mode. ClearLastBook empties
	/// it, so the next open counts as a first launch or another book.
	/// </summary>
	public string BookID;

	public AJFlowPlayer FlowPlayer;
	public UIController UIC;

	/// <summary>
	/// Filled on each full open outside invisible mode. UpdateCurrenciesValues reads the names in
	/// order, and the instruction handler looks up a changed variable's position here.
	/// </summary>
	private string[] CurrencyVariables;

	public BookOffersController BOffersC;

	private SaveLoadSystem SaveLoad;
	private LocalizController LocalizC;

	/// <summary>
	/// Branches of the latest paused object. Once a choice or wardrobe is generated from them,
	/// Continue and the wardrobe instruction set this to null, so a later tap plays on instead of
	/// rebuilding.
	/// </summary>
	private List<AJObj> CurrentFragmentBranchesInfo;
	/// <summary>
	/// Same list, but never consumed, so ReloadChoiceIfItsActive can rebuild the choice that is
	/// currently shown.
	/// </summary>
	private List<AJObj> LastFragmentBranchesInfoForRegeneratingChoice;

	public DialogChoice CurrentChoice;
	public List<WardrobeEntry> BuildedWardrobe;

	// это моменты, когда DF грузит регулярный лейаут, а нужен реопен
	private bool NextJumpIsReloadChapter;

	/// <summary>
	/// Set when a jump targets an instruction containing "Checkpoint;". The next Checkpoint
	/// instruction then loads the checkpoint snapshot instead of saving over it, and clears the
	/// flag.
	/// </summary>
	private bool AfterJumpToCheckpoint;
	/// <summary>
	/// Set by the first jump after a Restart instruction. The next Root object then restores the
	/// chapter-start snapshot instead of saving a new one.
	/// </summary>
	private bool AfterJumpToChapterStart;

	/// <summary>
	/// Seconds left on a timed choice; 0 or less means no countdown. GenerateChoice sets it to
	/// 10.01 and a taken choice resets it to 0.
	/// </summary>
	private float RandomChoiceTimer;

	private string PlayerName;

	/// <summary>
	/// Each is 0 or 1 and multiplies every volume write, including each fade step, so a muted
	/// channel stays silent through fades.
	/// </summary>
	private float HideSoundVolumeMultiplier;
	private float HideMusicVolumeMultiplier;
	private AudioSource LocationIdleAudioS;
	private AudioSource MusicAudioS;

	private BookLoadData LoadData;

	#region SnapshotRelatedVariables
	/// <summary>
	/// An empty value lets the next dialogue fragment adopt its parent as the current subchapter
	/// without a subchapter change.
	/// </summary>
	private string CurrentSubchapterID;
	/// <summary>
	/// When empty, GetMainPersonID returns "Main". It is set from an Entity attachment of a
	/// subchapter and cleared on every subchapter change.
	/// </summary>
	private string CurrentOverridedMainID;
	private string CurrentLocationAID;
	private EMusicType CurrentMusic;
	private int CurrentChapterIndex;
	#endregion

	private bool IntroMode;
	public bool CurrentChapterHasBeenFinished;

	public BundlesController BC;

	public bool WasOpenedInThisSession;
	public bool IsOpeningRightNow;
	public bool WasClosedInTheChapterMiddleLastTime;

	/// <summary>
	/// Reset to 0 when a new chapter is opened, and incremented once per dialogue fragment handled.
	/// </summary>
	public int DFCountFromChapterStart;

	private bool NextChoiceIsWardrobe;

	//OFFER
	private string ActiveOfferID;
	/// <summary>
	/// OpenBook consumes this and resets it to None at its end, so a delayed offer mode applies to
	/// a single open.
	/// </summary>
	private DelayedOpenOfferModeE DelayedOfferMode;

	//INVISIBLE BOOK MODE
	private static bool InvisibleBookMode;

	/// <summary>
	/// Kept so ChangeMusic can stop a fade that is still running before it starts the next one,
	/// leaving only one music fade active.
	/// </summary>
	private Coroutine ChangeMusicCoroutine;

	/// <summary>
	/// Both are set on every Root object. The first lets the chapter's first subchapter skip the
	/// divider; the second makes the first dialogue fragment also save a per-chapter snapshot.
	/// </summary>
	public bool FirstSubchapterInChapter;
	public bool FirstDFInChapter;

	/// <summary>
	/// Creates two looping AudioSources on this GameObject at full volume. Every sound method uses
	/// them and only SwitchSoundsStateBecauseOfAd checks them for null, so Init must come first.
	/// </summary>
	public void Init()
	{
		BOffersC = GameController.instance.BOffersC;
		SaveLoad = GameController.instance.DataC;
		UIC.Init(this);
		LocalizC = GameController.instance.LocalizC;

		LocationIdleAudioS = gameObject.AddComponent<AudioSource>();
		MusicAudioS = gameObject.AddComponent<AudioSource>();
		LocationIdleAudioS.volume = 1;
		MusicAudioS.volume = 1;
		LocationIdleAudioS.loop = true;
		MusicAudioS.loop = true;

		BC = BundlesController.instance;
	}

	/// <summary>
	/// Returns the 1-based chapter from the last-phrase snapshot, capped at 12, and writes the cap
	/// back into the saved data. A stored index of 14 gives 15, which exceeds 12, so the index is
	/// rewritten to 11 and 12 is returned. With no snapshot the result is 1.
	/// </summary>
	public int GetActualChapterN(string _id)
	{
		BookLoadData _book_data = SaveLoad.GetBookData(_id);
		StorySnapshot _snapshot = _book_data.GetSnapshot(ESnapshotType.LastDialogPhrase);
		if (_snapshot != null)
		{
			int _chap_n = _snapshot.CurrentChapterIndex + 1;
			if (_chap_n > 12)
			{
				_snapshot.CurrentChapterIndex = 11;
				_book_data.SetSnapshot(ESnapshotType.LastDialogPhrase, _snapshot);
			}
			return _snapshot.CurrentChapterIndex + 1;

		}
		return 1;
	}


	public void SetDelayedOfferMode(DelayedOpenOfferModeE _mode)
	{
		DelayedOfferMode = _mode;
	}

	#region INVISIBLE BOOK MODE
	/// <summary>
	/// The flag is static, so it holds for every BookController until it is set false again, for
	/// example by CloseOfferDuringInvisibleMode.
	/// </summary>
	public static void SetInvisibleModeState(bool _state)
	{
		InvisibleBookMode = _state;
	}

	public static bool IsInvisibleModeActive()
	{
		return InvisibleBookMode;
	}
	#endregion

	public void OpenBook(string _id, bool _continue)
	{
		// Same book with _continue only resumes UI and audio. Same book without it reloads with
		// the new-chapter UI. A different book, or an empty BookID after ClearLastBook, rebuilds
		// the whole UI.
		BCOpeningModeE _opening_mode;

		if (BookID != string.Empty)
		{
			if (BookID == _id)
			{
				_opening_mode = _continue ? BCOpeningModeE.Continue : BCOpeningModeE.NewChapter;
			}
			else
			{
				_opening_mode = BCOpeningModeE.FirstLaunchOrAnotherBook;
			}
		}
		else
		{
			_opening_mode = BCOpeningModeE.FirstLaunchOrAnotherBook;
		}

		BookID = _id;

		// Invisible mode mutes both channels and shows the UI only for offers. There is no
		// recent-list update, analytics, flow player setup or snapshot load.
		if (IsInvisibleModeActive())
		{
			UpdateSoundStatesFromSettings(false, false);
			if (_opening_mode == BCOpeningModeE.NewChapter)
			{
				UIC.BookUI.Show();
			}
			else
			{
				UIC.BuildUI(BookID);
			}
			CheckOfferExistence(DelayedOfferMode);
		}
		else
		{
			CurrentChapterHasBeenFinished = false;

			SaveLoad.AddThisBookToRecent(BookID);

			//пользователь вернулся в случае когда, закрыл на середине новую главу и сменил историю
			if (WasOpenedInThisSession && WasClosedInTheChapterMiddleLastTime)
			{
				// Reported only after a forced close in the middle of a paid chapter (see
				// CloseBook), and only when another story is opened. The flag is cleared either
				// way.
				if (GameController.instance.DataC.Data.Stats.LastOpenedStoryID != _id)
				{
					AnalyticsC.Instance.SendLeftBookEvent(EPlayerLeftBookType.PlayerChangedStoryInTheMOC, GameController.instance.DataC.Data.Stats, _id);
				}

				WasClosedInTheChapterMiddleLastTime = false;
			}

			if (SaveLoad.Data.IsTutorialActive != string.Empty)
			{
				// Opening any book other than the one the tutorial runs in ends the tutorial in
				// analytics.
				if (SaveLoad.Data.IsTutorialActive != BookID)
					AnalyticsC.Instance.BreakTutorial();
			}

			WasOpenedInThisSession = true;
			// Gates both timers in Update; CloseBook clears it.
			IsOpeningRightNow = true;

			UpdateSoundStatesFromSettings(SaveLoad.Data.Settings.SoundIsEnable, SaveLoad.Data.Settings.MusicIsEnable);

			GameController.instance.CheckMeasureConsent();

			if (_opening_mode == BCOpeningModeE.Continue)
			{
				// Continue mode leaves the flow player, position and audio clips as they were and
				// only unpauses them.
				ContinueSoundsAndMusic();
				UIC.BookUI.Show();
				if (DelayedOfferMode == DelayedOpenOfferModeE.ShowOfferWindowAfterBookOpening)
				{
					UIC.BookUI.OpenOfferWindow();
				}
			}
			else
			{
				LoadData = SaveLoad.GetBookData(_id);
				CurrencyVariables = BC.GetBookCurrenciesVars().ToArray();

				// Registers OnFlowPlayerPaused and OnBranchesUpdated as callbacks, so each later
				// Play call leads back into this class.
				FlowPlayer.Init(_id, this, OnFlowPlayerPaused, OnBranchesUpdated, SaveLoad.GetSafeCurrencies());
				// ОСТАТКИ
				if (SaveLoad.Data.IsActiveChapter && SaveLoad.Data.ChapterAnalytics.UniqueID != BC.Meta.UniqueID)
				{
					// Chapter analytics still open for a different book are closed as not finished
					// before this book can start its own.
					AnalyticsC.Instance.FinishChapterPassing(SaveLoad.Data.ChapterAnalytics.Copy(), false);
					SaveLoad.Data.IsActiveChapter = false;
					SaveLoad.Data.ChapterAnalytics = null;

				}

				if (_opening_mode == BCOpeningModeE.NewChapter)
				{
					UIC.BookUI.Show();
					DFCountFromChapterStart = 0;

					if (AnalyticsC.Instance.MCS_WaitForPlayerEnterChapter)
					{
						AnalyticsC.Instance.SendMCSPlayerEnterChapter(BookID, GetCurrentChapterN());
					}
				}
				else
				{
					UIC.BuildUI(BookID);
				}

				// данные сбрасываются перед загрузкой снапшота
				CurrentChapterIndex = 0;
				// Cleared before the snapshot is read, so a book without a snapshot does not
				// inherit the previous book's chapter, music, subchapter or offer.
				CurrentMusic = EMusicType.Silence;
				CurrentSubchapterID = string.Empty;
				CurrentOverridedMainID = string.Empty;
				ActiveOfferID = string.Empty;

				StorySnapshot _last_snapshot = LoadData.GetSnapshot(ESnapshotType.LastDialogPhrase);
				// The flag is consumed on read. When it is set, reading starts at the entry point
				// of the snapshot's chapter instead of the saved object.
				bool _init_chapter = LoadData.NeedToInitializeNewChapter;

				if (_init_chapter)
				{
					LoadData.NeedToInitializeNewChapter = false;
				}

				if (_last_snapshot != null)
				{
					FlowPlayer.LoadChapterObjects();
					LoadSnapshot(_last_snapshot);
					UpdatePlayerName();
					UIC.BookUI.SetCustmizationChoices(LoadData.PlayerHairChoice, LoadData.PlayerClothesChoice);
					AIReader.Instance.StartReading();
					if (_init_chapter)
					{
						FirstSubchapterInChapter = true;
						FirstDFInChapter = true;
						FlowPlayer.Load(BC.GetChapterEntryPoint(CurrentChapterIndex));
					}
					else
					{
						FlowPlayer.Load(_last_snapshot.EntryObjectID);
					}
				}
				else
				{
					// No snapshot means a new story. Intro mode shows the name window, and
					// FinishIntroMode later starts chapter 0.
					FlowPlayer.LoadChapterObjects();
					IntroMode = true;
					UIC.BookUI.ShowTypeYourNameWindow();
				}

				UpdateCurrenciesValues();
				UIC.BookUI.SetCustmizationChoices(LoadData.PlayerHairChoice, LoadData.PlayerClothesChoice);
				BookLoadSolver.CheckRewardAfterSolving();

				CheckOfferExistence(DelayedOfferMode);
			}
		}
		// Reset on every path.
		DelayedOfferMode = DelayedOpenOfferModeE.None;
	}

	public void ClearLastBook()
	{
		BookID = string.Empty;
	}

	public UIBookInfo GetBookUIC()
	{
		return UIC.BookUI;
	}

	public BookLoadData GetBookLoadData()
	{
		return LoadData;
	}

	/// <summary>
	/// Closes chapter analytics if any are open, increments the three chapter counters by one each
	/// and saves. With no open analytics, only the counters and the active flag change.
	/// </summary>
	public void FinishCurrentChapter()
	{
		if (SaveLoad.Data.ChapterAnalytics != null)
		{
			AnalyticsC.Instance.FinishChapterPassing(SaveLoad.Data.ChapterAnalytics.Copy());
		}

		if (GameController.BuildForTesters)
		{
			if (SaveLoad.Data.ChapterAnalytics != null)
			{
				ChapterAnalyticsData _analytics = SaveLoad.Data.ChapterAnalytics;
				// The tester event gets the total including this chapter, hence the +1 before the
				// increment below.
				AnalyticsC.Instance.TesterFinishedChapter(_analytics.UniqueID, GetCurrentChapterN(), Mathf.RoundToInt(_analytics.Duration), (SaveLoad.Data.Stats.TotalChaptersCount + 1));
			}
		}


		SaveLoad.Data.IsActiveChapter = false;
		SaveLoad.Data.ChapterAnalytics = null;

		SaveLoad.Data.Stats.TotalChaptersCount++;
		SaveLoad.Data.Stats.ChaptersFromAskRate++;
		SaveLoad.Data.Stats.ChaptersFromAskSocial++;
		SaveLoad.Save();
	}

	/// <summary>
	/// Starts at chapter 0's entry point and saves a chapter-start snapshot at once; that save also
	/// clears PlayerHasntStartedFirstStory.
	/// </summary>
	public void FinishIntroMode()
	{
		FlowPlayer.Load(GetEntryPoint());
		SaveSnapshot(ESnapshotType.LastChapterStart);
		AIReader.Instance.StartReading();
	}

	public string GetEntryPoint()
	{
		return BC.GetChapterEntryPoint(0);
	}


	/// <summary>
	/// With AIReader inactive, the flag turns repeat calls into no-ops, so the chapter index
	/// advances once. With AIReader active, the window opens on every call and the index is not
	/// advanced here.
	/// </summary>
	public void EndCurrentChapter()
	{
		if (!AIReader.Instance.isActive())
		{
			if (CurrentChapterHasBeenFinished)
			{
				return;
			}
			else
			{
				CurrentChapterHasBeenFinished = true;
			}
		}

		UIC.BookUI.ShowChapterEndWindow(false);
		if (!AIReader.Instance.isActive())
			IncCurrentChapter();

		AnalyticsC.Instance.UpdateAnalyticsSegmentation();
	}

	/// <summary>
	/// Marks the load data finished and deactivates this book's active offer if there is one;
	/// nothing is saved here.
	/// </summary>
	public void FinishBook()
	{
		LoadData.Finished = true;
		BOfferGameData _active_offer = BOffersC.GetActiveOfferForThisBook(BookID);
		if (_active_offer != null)
		{
			BOffersC.DeactivateOffer(_active_offer.BookID, _active_offer.OfferID, false);
		}

	}

	public string GetIntroLocation()
	{
		return BC.GetIntroLocation();
	}

	public void NullCurrentChoice()
	{
		CurrentChoice = null;
	}

	/// <summary>
	/// A forced close during a paid chapter sets WasClosedInTheChapterMiddleLastTime, which the
	/// next OpenBook reports. Audio is paused, not stopped, so a Continue-mode open resumes it.
	/// </summary>
	public void CloseBook(bool _forced)
	{
		if (_forced && LoadData != null)
		{
			if (LoadData.WasCurrentChapterPaid)
			{
				WasClosedInTheChapterMiddleLastTime = true;
			}
		}

		IsOpeningRightNow = false;

		UIC.BookUI.CheckDelayedOfferCoroutines();
		UIC.BookUI.Hide();
		PauseSoundsAndMusic();
		if (_forced)
			GameController.instance.MenuUI.OpenMainScreen(true);
	}

	#region SOUNDS AND MUSIC
	public void StopSoundsAndMusic()
	{

		MusicAudioS.Stop();
		LocationIdleAudioS.Stop();
	}


	public void PauseSoundsAndMusic()
	{
		MusicAudioS.Pause();
		LocationIdleAudioS.Pause();
	}

	public void ContinueSoundsAndMusic()
	{
		MusicAudioS.UnPause();
		LocationIdleAudioS.UnPause();
	}

	public void UpdateSoundStatesFromSettings(bool _sounds_enabled, bool _music_enabled)
	{
		// A fade in progress picks up the new 0 or 1 factor on its next step.
		HideMusicVolumeMultiplier = _music_enabled ? 1f : 0f;
		HideSoundVolumeMultiplier = _sounds_enabled ? 1f : 0f;

		MusicAudioS.volume = HideMusicVolumeMultiplier;
		LocationIdleAudioS.volume = HideSoundVolumeMultiplier;
	}

	public void SwitchSoundsStateBecauseOfAd(bool _audio_state)
	{
		if (MusicAudioS == null || LocationIdleAudioS == null)
			return;

		SettingsData _s_data = GameController.instance.DataC.Data.Settings;
		// A channel is audible only if both the ad state and the saved setting allow it: true with
		// music disabled still gives 0. The null check covers calls made before Init.
		HideMusicVolumeMultiplier = _audio_state && _s_data.MusicIsEnable ? 1f : 0f;
		HideSoundVolumeMultiplier = _audio_state && _s_data.SoundIsEnable ? 1f : 0f;

		MusicAudioS.volume = HideMusicVolumeMultiplier;
		LocationIdleAudioS.volume = HideSoundVolumeMultiplier;
	}

	#endregion

	/// <summary>
	/// Kept in memory for text substitution and in LoadData, which SaveSnapshot later passes to
	/// SetBookData.
	/// </summary>
	public void SavePlayerName(string _name)
	{
		PlayerName = _name;
		LoadData.PlayerName = _name;
	}

	public void SaveCustomizationChoicee(int _hair, int _clothes)
	{
		LoadData.PlayerHairChoice = _hair;
		LoadData.PlayerClothesChoice = _clothes;
	}

	public string GetMainPersonID()
	{
		if (string.IsNullOrEmpty(CurrentOverridedMainID))
		{
			return "Main";
		}
		else
		{
			return CurrentOverridedMainID;
		}
	}

	/// <summary>
	/// Restores the snapshot's state, skips the location wait and resumes from the snapshot's saved
	/// object.
	/// </summary>
	public void AIReaderLoadSnapshot(StorySnapshot _snapshot)
	{
		LoadSnapshot(_snapshot);
		GetBookUIC().SkipChangeLocationWaitingWithDelay();
		FlowPlayer.Load(_snapshot.EntryObjectID);
	}

	public StorySnapshot GetLastPointSnapshot()
	{
		return LoadData.GetSnapshot(ESnapshotType.LastDialogPhrase);
	}

	/// <summary>
	/// Restores chapter, main-person override and subchapter, starts location and music fades, and
	/// pushes saved variables plus the current safe currencies into the flow player. Callers load
	/// the object position themselves.
	/// </summary>
	private void LoadSnapshot(StorySnapshot _snapshot)
	{
		Debug.LogWarning("LoadSnapshot str " + JsonConvert.SerializeObject(_snapshot));
		CurrentChapterIndex = _snapshot.CurrentChapterIndex;
		CurrentOverridedMainID = _snapshot.CurrentOverridedMainID;
		CurrentSubchapterID = _snapshot.CurrentSubchapterID;

		ChangeLocationIdle(_snapshot.CurrentLocationAID);
		ChangeLocationSprite(_snapshot.CurrentLocationAID);
		ChangeMusic(_snapshot.CurrentMusic);

		FlowPlayer.UpdateBookVariables(_snapshot.GlobalVariables, SaveLoad.GetSafeCurrencies());
	}

	/// <summary>
	/// Book variables are copied from ObscuredInt into plain ints. The entry is the flow player's
	/// current object, so loading the snapshot replays from that object.
	/// </summary>
	private StorySnapshot PrepareStorySnapshot(ESnapshotType _type)
	{
		StorySnapshot _snapshot = new StorySnapshot();
		_snapshot.Type = _type;
		_snapshot.CurrentChapterIndex = CurrentChapterIndex;
		_snapshot.CurrentOverridedMainID = CurrentOverridedMainID;
		_snapshot.CurrentLocationAID = CurrentLocationAID;
		_snapshot.CurrentMusic = CurrentMusic;
		_snapshot.EntryObjectID = FlowPlayer.GetCurrentObjectId();

		Dictionary<string, int> _cvars = new Dictionary<string, int>();
		Dictionary<string, ObscuredInt> _bvars = FlowPlayer.GetBookVariables();
		foreach (KeyValuePair<string, ObscuredInt> _var in _bvars)
		{
			_cvars.Add(_var.Key, _var.Value);
		}
		_snapshot.GlobalVariables = _cvars;

		return _snapshot;
	}

	/// <summary>
	/// Does nothing in invisible mode. Otherwise the snapshot always lands in LoadData, but
	/// SetBookData is skipped while AIReader is active.
	/// </summary>
	private void SaveSnapshot(ESnapshotType _type)
	{

		if (IsInvisibleModeActive())
		{
			Debug.LogError("Try to save snapshot during invisible book mode;");
			return;
		}

		LoadData.SetSnapshot(_type, PrepareStorySnapshot(_type));

		int[] _currencies = FlowPlayer.GetPremiumVars();

		// Elements 1 and 0 of the flow player's premium variables are passed in that order.
		SaveLoad.SetCurrencies(_currencies[1], _currencies[0]);

		//баг с сохранением при аи ссинг
		if (!AIReader.Instance.isActive())
		{
			SaveLoad.SetBookData(LoadData.ID, LoadData);
		}

		//после сохранения первого снапшота можно считать, что начал читать пользователь
		if (_type == ESnapshotType.LastChapterStart)
		{
			if (SaveLoad.Data.Stats.PlayerHasntStartedFirstStory)
			{
				SaveLoad.Data.Stats.PlayerHasntStartedFirstStory = false;
			}
		}
	}

	/// <summary>
	/// Keyed by the current chapter index and taken at the chapter's first dialogue fragment. It
	/// follows the same invisible-mode and AIReader rules as SaveSnapshot.
	/// </summary>
	private void SaveChapterSnapshot()
	{
		if (IsInvisibleModeActive())
		{
			Debug.LogError("Try to save snapshot during invisible book mode;");
			return;
		}

		LoadData.SaveChapterSnapshot(CurrentChapterIndex, PrepareStorySnapshot(ESnapshotType.LastDialogPhrase));
		if (!AIReader.Instance.isActive())
		{
			SaveLoad.SetBookData(LoadData.ID, LoadData);
		}
	}

	public void ChangeLocationSprite(string _l_aid)
	{
		// Recorded here so the next snapshot stores the shown location.
		CurrentLocationAID = _l_aid;
		UIC.ChangleLocation(_l_aid);
	}


	/// <summary>
	/// Fades from 1 down at 4 per second, swaps the clip, then fades back up. At 60 fps each step
	/// is about 0.067, so each half takes about 15 steps, roughly 0.25 s. Every step is scaled by
	/// HideSoundVolumeMultiplier.
	/// </summary>
	public IEnumerator SwitchLocationIdle(string _l_aid)
	{
		float _start_volume = 1;
		while (_start_volume > 0)
		{
			_start_volume -= Time.deltaTime * 4f;
			if (_start_volume < 0)
				_start_volume = 0;
			LocationIdleAudioS.volume = _start_volume * HideSoundVolumeMultiplier;
			yield return new WaitForSeconds(Time.deltaTime);

		}
		LocationIdleAudioS.clip = BC.GetLocationIdle(_l_aid);
		LocationIdleAudioS.Play();

		while (_start_volume < 1)
		{
			_start_volume += Time.deltaTime * 4f;
			if (_start_volume > 1)
				_start_volume = 1;
			LocationIdleAudioS.volume = _start_volume * HideSoundVolumeMultiplier;
			yield return new WaitForSeconds(Time.deltaTime);

		}
		yield return null;
	}

	public void ChangeMusic(EMusicType _music)
	{
		// Recorded at once, so a snapshot taken during the fade stores the target music.
		CurrentMusic = _music;
		if (ChangeMusicCoroutine != null)
		{
			StopCoroutine(ChangeMusicCoroutine);
		}
		ChangeMusicCoroutine = StartCoroutine(SwitchMusic(_music));
	}


	/// <summary>
	/// Fades from the current volume, which already includes the mute factor. The fade lasts about
	/// 1 s toward Silence and 0.25 s otherwise, and a muted channel starting at 0 skips the
	/// fade-out. Silence stops the source without fading in.
	/// </summary>
	public IEnumerator SwitchMusic(EMusicType _music)
	{
		float _start_volume = MusicAudioS.volume;

		while (_start_volume > 0)
		{
			_start_volume -= Time.deltaTime * (_music == EMusicType.Silence ? 1f : 4f);
			if (_start_volume < 0)
				_start_volume = 0;
			MusicAudioS.volume = _start_volume * HideMusicVolumeMultiplier;
			yield return new WaitForSeconds(Time.deltaTime);
		}

		if (_music == EMusicType.Silence)
		{
			MusicAudioS.Stop();
		}
		else
		{
			// The clip is fetched by the lowercased enum name, so Battle requests "battle".
			MusicAudioS.clip = BC.GetMusicClip(_music.ToString().ToLower());
			MusicAudioS.Play();

			while (_start_volume < 1)
			{
				_start_volume += Time.deltaTime * 4f;
				if (_start_volume > 1)
					_start_volume = 1;
				MusicAudioS.volume = _start_volume * HideMusicVolumeMultiplier;
				yield return new WaitForSeconds(Time.deltaTime);

			}
		}

		yield return null;
	}

	public void ChangeLocationIdle(string _l_aid)
	{
		StartCoroutine(SwitchLocationIdle(_l_aid));
	}

	public string GetPlayerName()
	{
		return PlayerName;
	}

	public void UpdatePlayerName()
	{
		PlayerName = LoadData.PlayerName;
	}

	/// <summary>
	/// Deletes the saved data, force-closes the book and opens its pre-book screen. BookID stays
	/// set, so the next OpenBook of this id is not treated as another book.
	/// </summary>
	public void RestartAStory()
	{
		SaveLoad.RemoveBookData(BookID);

		CloseBook(true);
		GameController.instance.MenuUI.PreBookUI.Open(BookID, false);
	}


	/// <summary>
	/// Fills one value per CurrencyVariables entry in the same order, so it relies on OpenBook
	/// having set that array.
	/// </summary>
	public void UpdateCurrenciesValues()
	{
		int[] _values = new int[CurrencyVariables.Length];

		for (int i = 0; i < CurrencyVariables.Length; i++)
		{
			_values[i] = FlowPlayer.GetVariableValueByName(CurrencyVariables[i]);
		}
		UIC.SetCurrenciesValue(_values);
		UIC.BookUI.UpdateKarmaState();
	}

	/// <summary>
	/// These guards make the three calls no-ops until a book has been opened in this session.
	/// </summary>
	public void SyncCurrenciesValues()
	{
		if (!WasOpenedInThisSession || FlowPlayer == null)
			return;

		FlowPlayer.SetPremiumVars(GameController.instance.DataC.GetSafeCurrencies());
		UpdateCurrenciesValues();
	}

	public void ReloadChoiceIfItsActive()
	{
		if (!WasOpenedInThisSession || FlowPlayer == null)
			return;

		Debug.Log("ReloadChoiceIfItsActive");
		if (CurrentChoice != null)
		{
			UIC.ClearDialogEntries();
			// Rebuilds from LastFragmentBranchesInfoForRegeneratingChoice, because the current
			// list was already consumed when the choice was first shown.
			GenerateChoice(true);
		}
	}

	public void ResaveSnapshotAfterPurchase()
	{
		if (!WasOpenedInThisSession || FlowPlayer == null)
			return;

		Debug.Log("ResaveSnapshotAfterPurchase");
		SaveSnapshot(ESnapshotType.LastDialogPhrase);
	}

	/// <summary>
	/// Reads the variable through AJFlowPlayer.instance rather than the FlowPlayer field. An
	/// unknown compare type returns false.
	/// </summary>
	public bool CheckArticyCondition(string _var_name, int _value, EChoiceEntryCompareType _ctype)
	{
		int _var_value = AJFlowPlayer.instance.GetVariableValueByName(_var_name);
		bool _result = false;

		switch (_ctype)
		{

			case EChoiceEntryCompareType.Equal:
				return _var_value == _value;
			case EChoiceEntryCompareType.Less:
				return _var_value < _value;
			case EChoiceEntryCompareType.LessOrEqual:
				return _var_value <= _value;
			case EChoiceEntryCompareType.More:
				return _var_value > _value;
			case EChoiceEntryCompareType.MoreOrEqual:
				return _var_value >= _value;
			case EChoiceEntryCompareType.NonEqual:
				return _var_value != _value;
			default:
				return _result;
		}
	}

	/// <summary>
	/// Prefixes and capitalizes the name, so "premium" is read as "Currency.Premium"; _var_name
	/// must be non-empty. The flow player is found with FindObjectOfType on every call.
	/// </summary>
	public static bool CheckChoiceCondition(string _var_name, int _value, EChoiceEntryCompareType _ctype)
	{

		// чойсы генерятся не в этом же объекте, поэтому так вот
		string _fin_prefix = "Currency.";
		_fin_prefix += _var_name[0].ToString().ToUpper();
		_fin_prefix += _var_name.Substring(1);

		int _var_value = FindObjectOfType<AJFlowPlayer>().GetVariableValueByName(_fin_prefix);
		bool _result = false;
		switch (_ctype)
		{

			case EChoiceEntryCompareType.Equal:
				return _var_value == _value;
			case EChoiceEntryCompareType.Less:
				return _var_value < _value;
			case EChoiceEntryCompareType.LessOrEqual:
				return _var_value <= _value;
			case EChoiceEntryCompareType.More:
				return _var_value > _value;
			case EChoiceEntryCompareType.MoreOrEqual:
				return _var_value >= _value;
			case EChoiceEntryCompareType.NonEqual:
				return _var_value != _value;
			default:
				return _result;
		}
	}

	public void StartNewGameHandler()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Application.LoadLevel(0);
	}

	public void OpenShop(bool _diamonds)
	{
		// The book is closed without forcing, so reopening it can continue in place; without
		// internet, only an information window appears.
		GameController.instance.ExternalC.LightCheckInternetWrapper(() =>
		{
			CloseBook(false);
			GameController.instance.MenuUI.OpenMainScreen(false);
			GameController.instance.MenuUI.OpenShopScreenFromStory(_diamonds);
		}, () =>
		{
			GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("NeedInternetForThisActionText"), string.Empty, null);
		}, true);
	}

	public void OpenVIP()
	{
		GameController.instance.MenuUI.VIPUI.Open(EVIPWindowReferer.EndChapterWindow);
	}


	public void OnFlowPlayerPaused(AJObj aObject)
	{

		if (IsInvisibleModeActive())
		{
			return;
		}

		// A pause means any shown choice has been answered, so its entries are removed before the
		// next object is handled.
		if (CurrentChoice != null)
		{
			UIC.ClearDialogEntries();
			CurrentChoice = null;
		}

		if (aObject.EType == AJType.Root)
		{
			FirstSubchapterInChapter = true;
			FirstDFInChapter = true;

			if (AfterJumpToChapterStart)
			{
				// Reached after a Restart jump: the saved chapter start is restored, the player is
				// told the chapter was reloaded, and chapter analytics restart rather than begin
				// anew.
				AfterJumpToChapterStart = false;

				LoadSnapshot(LoadData.GetSnapshot(ESnapshotType.LastChapterStart));
				GetBookUIC().SkipChangeLocationWaitingWithDelay();
				UIC.ShowAdditionalInfo(Localiz.G("InBookNotifyChapterReloaded"));


				if (SaveLoad.Data.ChapterAnalytics != null)
				{
					SaveLoad.Data.ChapterAnalytics.RestartChapter();
				}


			}
			else
			{
				// A normal chapter start saves its snapshot. Analytics begin only if none are
				// active, so reopening mid-chapter keeps the running record.
				SaveSnapshot(ESnapshotType.LastChapterStart);

				if (!SaveLoad.Data.IsActiveChapter)
				{

						SaveLoad.Data.ChapterAnalytics = new ChapterAnalyticsData(BC.Meta.UniqueID, "v1", CurrentChapterIndex + 1, BC.GetBookCurrenciesVars());
	

					SaveLoad.Data.IsActiveChapter = true;
					AnalyticsC.Instance.StartChapterPassing(SaveLoad.Data.ChapterAnalytics.Copy());
				}
			}

			FlowPlayer.Play(0);
		}
		else if (aObject.EType == AJType.DialogueFragment)
		{
			DFCountFromChapterStart++;
			// DF разделены подглавами, нужно проверять, не началось ли новое под-глава
			string _sub_c_aid = aObject.Properties.Parent;
			// Each fragment's parent is its subchapter; a change is detected by comparing with
			// CurrentSubchapterID.
			if (string.IsNullOrEmpty(CurrentSubchapterID))
			{
				CurrentSubchapterID = _sub_c_aid;

			}
			else
			{
				if (CurrentSubchapterID != _sub_c_aid)
				{
					// Forced mode ends in ReplayCurrentObj, so this fragment comes back, now
					// matches the subchapter, and is shown. Returning here avoids showing it
					// twice.
					ChangeSubchapter(FlowPlayer.ObjectsList[_sub_c_aid], true);
					return;
				}
			}


			SaveLoad.Data.Stats.LastOpenedStoryID = BC.Meta.UniqueID;
			SaveLoad.Data.Stats.LastOpenedChapterN = CurrentChapterIndex + 1;
			SaveLoad.Data.Stats.LastPhraseTechId = aObject.Properties.TechnicalName;


			// Every shown fragment becomes the resume point; only the chapter's first one also
			// fills the per-chapter snapshot.
			SaveSnapshot(ESnapshotType.LastDialogPhrase);
			if (FirstDFInChapter)
			{
				SaveChapterSnapshot();
				Debug.Log("!!! saved chapter snapshot");
				FirstDFInChapter = false;
			}

			if (AIReader.Instance.isActive())
			{
				// During AIReader playback, fragments already shown are skipped by continuing
				// straight away.
				if (AIReader.Instance.HasDFBeenShown(FlowPlayer.GetCurrentObjectId()))
				{
					Debug.Log("skip " + FlowPlayer.GetCurrentObjectId());
					Continue();
					return;
				}
			}
			else
			{
				string _sdirections = LocalizC.GetBookLocalizString(aObject.Properties.StageDirections);
				if (SaveLoad.Data.IsTutorialActive != string.Empty && _sdirections.Contains("t"))
				{
					// Stage directions such as "t3;" lose every "t" and ";" and leave "3", which
					// is sent as tutorial step 3. Text that does not parse is ignored.
					string _digit_s = _sdirections.Replace("t", string.Empty).Replace(";", string.Empty);
					int _digit;
					if (int.TryParse(_digit_s, out _digit))
					{

						AnalyticsC.Instance.SendTutorialStep(_digit);
					}
				}
			}


			string s_aid = aObject.Properties.Speaker;
			string _spekaer = FlowPlayer.GetSpeakerDisplayName(s_aid);

			string _sname = LocalizC.GetBookLocalizString(_spekaer);
			string _ch_atlas_name = BC.GetChAtlasNameByAID(s_aid);

			AJMetaCharacterData _ch_data = BC.GetCHMetaDataByAID(s_aid);

			// The main character's lines show the name the player entered.
			if (_ch_atlas_name == "Main")
			{
				_sname = GetPlayerName();
			}

			EChEmotion _emotion = EChEmotion.Standart;

			// A fragment color matches a reference when each of r, g and b differs by less than
			// 20; alpha is ignored. The first match's index i becomes (EChEmotion)i, and with no
			// match the emotion stays Standart.
			Func<Color32, Color32, bool> _cf = (_a, _b) =>
			{
				return System.Math.Abs(_a.r - _b.r) < 20 && System.Math.Abs(_a.g - _b.g) < 20 && System.Math.Abs(_a.b - _b.b) < 20;
			};
			Color32 _smote_color = (Color32)aObject.Properties.Color;
			Color32[] _emolor_pack = new Color32[]
							{
						new Color32(255, 0, 0, 0),
						new Color32(0, 110, 20, 0),
						new Color32(41, 6, 88, 0),
						new Color32(255, 134, 0, 0)
							};

			for (int i = 0; i < _emolor_pack.Length; i++)
			{
				if (_cf(_emolor_pack[i], _smote_color))
				{
					_emotion = (EChEmotion)i;
					break;
				}
			}

			string _stext = LocalizC.GetBookLocalizString(aObject.Properties.Text);
			// Both spellings of the placeholder are replaced by the player's name.
			_stext = _stext.Replace("pname", PlayerName).Replace("Pname", PlayerName);
			UIC.ShowDialogueFragment(_sname, _ch_data, _emotion, _stext, false);
		}
		else if (aObject.EType == AJType.Instruction)
		{
			string _raw_script = aObject.Properties.Expression;

			_raw_script = Articy.Unity.StringUtils.EscapeString(_raw_script);
			// 0 - item type, 1 - action, 2 - value
			string[] _rinstructions = _raw_script.Replace(@"\n", string.Empty).Replace(@"\r", string.Empty).Split(';');

			// The verbatim strings strip the two-character sequences \n and \r. Splitting on ';'
			// turns "A += 1;B = 2;" into two instructions and an empty tail, which is skipped.
			foreach (string _rinstr in _rinstructions)
			{
				if (string.IsNullOrEmpty(_rinstr))
				{
					continue;
				}

				// Keywords are matched as substrings in this order, so an instruction containing
				// "Checkpoint" is never parsed as a variable change.
				if (_rinstr.Contains("Checkpoint"))
				{
					if (AfterJumpToCheckpoint)
					{
						AfterJumpToCheckpoint = false;
						LoadSnapshot(LoadData.GetSnapshot(ESnapshotType.LastCheckpoint));
						GetBookUIC().SkipChangeLocationWaitingWithDelay();
						UIC.ShowAdditionalInfo(Localiz.G("InBookNotifyCheckpointLoaded"));
					}
					else
					{
						SaveSnapshot(ESnapshotType.LastCheckpoint);
						UIC.ShowAdditionalInfo(Localiz.G("InBookNotifyCheckpointSaved"));
					}
				}
				else if (_rinstr.Contains("Restart"))
				{
					NextJumpIsReloadChapter = true;
					Debug.Log("_raw_script == Restart;");
				}
				else if (_rinstr.Contains("END"))
				{
					// Returning skips the last-phrase save, playback and the currency refresh; the
					// end window takes over.
					UIC.BookUI.ShowChapterEndWindow(true);
					return;
				}
				else if (_rinstr.Contains("pname"))
				{
					continue;
				}
				else if (_rinstr.Contains("Actions.OpenWardrobe") && _rinstr.Contains("true"))
				{
					Debug.Log("NextChoiceIsWardrobe = true;");
					// The wardrobe is built at once from the current branches, which are then
					// consumed. Playback waits until CloseWardrobe picks a branch.
					NextChoiceIsWardrobe = true;
					GenerateChoice(false);
					CurrentFragmentBranchesInfo = null;

					return;
				}
				else
				{
					AInstruction ainstr = new AInstruction(_rinstr);
					if (!ainstr.BadParse)
					{
						FlowPlayer.ApplyInstruction(ainstr);

						// Only increments and decrements of currency variables are shown and
						// counted, not assignments or HideCurrency. A decrement is negated, so a
						// value of 2 shows as -2.
						if ((ainstr.Variable.Contains("Currency")) && !(ainstr.Variable.Contains("HideCurrency")) && (ainstr.ActionType != DInstuctionAction.Equal))
						{
							int _res_i = new List<string>(CurrencyVariables).IndexOf(ainstr.Variable);
							int _res_value_value = (ainstr.ActionType == DInstuctionAction.Decrement ? -1 : 1) * ainstr.Value;
							UIC.ShowIncreaseResourcesBlock(_res_i - 2, _res_value_value);
						if (SaveLoad.Data.IsActiveChapter && SaveLoad.Data.ChapterAnalytics != null)
						{
							SaveLoad.Data.ChapterAnalytics.ChangeCurrency(ainstr.Variable, _res_value_value);
						}

						}
						else if (ainstr.Variable.Contains("Remember")) //этот костыль, нужен, чтобы в consequences window идут следующим после currency
						{
							UIC.ShowConsequencesBlock();
						}
						else if (ainstr.Variable.Contains("Location.loc"))
						{
							// The instruction value is a location id, resolved to its asset id for
							// both the sprite and the idle sound.
							int _locid = ainstr.Value;
							AJMetaLocationData _lmdata = BC.GetLocationMetaDataByID(_locid);
							ChangeLocationSprite(_lmdata.AID);
							ChangeLocationIdle(_lmdata.AID);
						}
					}
				else
				{
					Debug.LogError("FAIL DURING PARSING INSTRUCTION "+ _rinstr);
				}


					// Runs for every instruction, parsed or not. "Silence" or "false" wins;
					// otherwise, with "true", the first matching style applies, "Romance" selects
					// Romantic, and any other text falls back to Silence.
					if (_rinstr.Contains("Music"))
					{
						if (_rinstr.Contains("Silence") || _rinstr.Contains("false"))
						{
							ChangeMusic(EMusicType.Silence);
						}
						else if (_rinstr.Contains("true"))
						{
							if (_rinstr.Contains("Adventure"))
							{
								ChangeMusic(EMusicType.Adventure);
							}
							else if (_rinstr.Contains("Battle"))
							{
								ChangeMusic(EMusicType.Battle);
							}
							else if (_rinstr.Contains("Drama"))
							{
								ChangeMusic(EMusicType.Drama);
							}
							else if (_rinstr.Contains("Fear"))
							{
								ChangeMusic(EMusicType.Fear);
							}
							else if (_rinstr.Contains("Romance"))
							{
								ChangeMusic(EMusicType.Romantic);
							}
							else
							{
								ChangeMusic(EMusicType.Silence);
							}
						}
					}
				}
			}
			// After all instructions, the resume point is saved and playback continues on branch
			// 0.
			SaveSnapshot(ESnapshotType.LastDialogPhrase);
			FlowPlayer.Play(0);
		}
		else if (aObject.EType == AJType.Condition)
		{
			if (AIReader.Instance.isActive())
			{
				// In AIReader mode, conditions are not evaluated here: the state is saved, the
				// reader is told a two-way branch was reached, and playback waits for it.
				SaveLoad.Data.Stats.LastOpenedStoryID = BC.Meta.UniqueID;
				SaveLoad.Data.Stats.LastOpenedChapterN = CurrentChapterIndex + 1;
				SaveLoad.Data.Stats.LastPhraseTechId = aObject.Properties.TechnicalName;
				SaveSnapshot(ESnapshotType.LastDialogPhrase);


				// 2 is special ammount for condition branch, 0 for insctruction, 1 for df, 
				int _choices_count = 2;
				AIReader.Instance.ChoiceHasBeenShownHandler(false, aObject.Properties.Id, GetLastPointSnapshot(), _choices_count);
			}
			else
			{
				Debug.Log("condFragment " + aObject.Properties.Expression);
				string _raw_expression = aObject.Properties.Expression;
				// The mode is chosen once for the whole expression. Any "||" makes it an OR of all
				// parts, even if "&&" also occurs, since both split alike. "a == 1 && b > 2"
				// starts true and turns false on a failed part; with "||" it starts false and
				// turns true on a passing part. Unparsed parts leave the result unchanged.
				bool _or_mode = _raw_expression.Contains("||");
				bool _final_res = false;
				if (!_or_mode)
				{
					_final_res = true;
				}
				string[] _exp = _raw_expression.Replace("&&", "|").Replace("||", "|").Split('|');
				foreach (string _rexp in _exp)
				{

					Debug.Log("entry " + _rexp);

					if (string.IsNullOrEmpty(_rexp))
					{
						continue;
					}
					ACondition _cond = new ACondition(_rexp);

					if (!_cond.BadParse)
					{
						// использовать надо именно это условие
						bool _entry_result = CheckArticyCondition(_cond.Variable, _cond.Value, _cond.CompareType);
						Debug.Log("_eresult " + _entry_result);

						if (_or_mode)
						{
							if (_entry_result)
							{
								_final_res = true;
							}
						}
						else
						{
							if (!_entry_result)
							{
								_final_res = false;
							}
						}
					}
					else
					{
						Debug.LogError("ERROR DURING PARSE CONDITION");
					}

				}

				Debug.Log("_result " + _final_res);

				string kw = BC.Meta.KarmaCurrency;
				// The karma notice is used only for karma currency names longer than four
				// characters, matched case-insensitively inside the expression.
				if (kw.Length > 4 && _raw_expression.ToLower().Contains(kw.ToLower()))
				{
					UIC.BookUI.SetNextDFragKarmaNotice();
				}

				// Branch 0 is the true path and branch 1 the false path.
				FlowPlayer.Play(_final_res ? 0 : 1);
			}
		}
		else if (aObject.EType == AJType.Jump)
		{
			AJObj _jumped_to = FlowPlayer.ObjectsList[aObject.Properties.Target];

			if (NextJumpIsReloadChapter)
			{
				// In AIReader mode, a reload jump and a jump to an instruction both go to the
				// reader, and playback does not continue here.
				if (AIReader.Instance.isActive())
				{
					AIReader.Instance.EndChapterOrFinishJumpHandler();
					return;
				}
				AfterJumpToChapterStart = true;
				NextJumpIsReloadChapter = false;
			}
			// если прыжок на инструкцию (пока только на чекпоинт)
			else if (FlowPlayer.GetETypeByID(_jumped_to.Properties.Id) == AJType.Instruction)
			{
				if (AIReader.Instance.isActive())
				{
					AIReader.Instance.EndChapterOrFinishJumpHandler();
					return;
				}
				// Only the exact text "Checkpoint;" in the target arms the checkpoint load.
				if (_jumped_to.Properties.Expression.Contains("Checkpoint;"))
				{
					AfterJumpToCheckpoint = true;
				}

			}

			FlowPlayer.Play(0);
		}
		else if (aObject.EType == AJType.Dialogue)
		{
			ChangeSubchapter(aObject);
		}
		else
		{
			FlowPlayer.Play(0);
		}
		// Runs after every branch that does not return early.
		UpdateCurrenciesValues();
	}

	/// <summary>
	/// Clears the main-person override and records the new subchapter. The handler then applies
	/// attachments in list order: a Location changes sprite and idle sound, and an Entity sets the
	/// override, where a later Entity wins.
	/// </summary>
	public void ChangeSubchapter(AJObj _subc_obj, bool _forced = false)
	{
		// возвращаем основного персонажа в его обычную позицию
		CurrentOverridedMainID = string.Empty;
		CurrentSubchapterID = _subc_obj.Properties.Id;

		Action _handler = () =>
		{
			// проверяем аттачи
			List<string> _attachments = _subc_obj.Properties.Attachments;
			for (int i = 0; i < _attachments.Count; i++)
			{
				AJType _attachment_type = FlowPlayer.GetETypeByID(_attachments[i]);
				string _attachment_aid = _attachments[i];
				if (_attachment_type == AJType.Location)
				{
					ChangeLocationSprite(_attachment_aid);
					ChangeLocationIdle(_attachment_aid);
				}
				else if (_attachment_type == AJType.Entity)
				{
					CurrentOverridedMainID = BC.GetChAtlasNameByAID(_attachment_aid);
					Debug.Log("!!!FIND CurrentOverridedMainID " + CurrentOverridedMainID);

				}
			}

			// Forced calls come from a fragment that already crossed into the new subchapter, so
			// that fragment is replayed instead of moving to the next object.
			if (!_forced)
			{
				FlowPlayer.Play(0);
			}
			else
			{
				FlowPlayer.ReplayCurrentObj();
			}
		};

		// The divider is skipped in AIReader mode and for the chapter's first subchapter;
		// otherwise the handler runs when the divider finishes.
		if (AIReader.Instance.isActive())
		{
			_handler();
		}
		else
		{
			if (FirstSubchapterInChapter)
			{
				FirstSubchapterInChapter = false;
				_handler();
			}
			else
			{
				UIC.BookUI.ShowSubchapterDivider(_handler);
			}
		}

	}

	public void OnBranchesUpdated(List<AJObj> aBranches)
	{
		if (IsInvisibleModeActive())
		{
			return;
		}
		// Stores the branches only. Continue decides later whether one branch plays on or several
		// build a choice.
		CurrentFragmentBranchesInfo = aBranches; //сохраняем инфу, если нужно будет сгененрить выбор не сразу, а после анимации ДФ
		LastFragmentBranchesInfoForRegeneratingChoice = aBranches;

	}

	public void ChooseChoiceEntryHandler(int _id, bool _from_premium_purchase = false)
	{
		ChoiceEntry _entry = CurrentChoice.Entries[_id];

		bool _is_enabled = true;
		bool _premium = false;
		bool _diamond = false;
		// Entries without a condition stay enabled. A condition entry is disabled by a false
		// compare, and a price entry by insufficient resources.
		if (_entry.Type != EChoiceEntryType.WithoutCondition)
		{
			if (_entry.Type == EChoiceEntryType.WithCondition)
			{
				ChoiceEntryWithCondition _ce = (ChoiceEntryWithCondition)_entry;
				if (_ce.CompareResult == false)
				{
					_is_enabled = false;
				}
			}
			else if (_entry.Type == EChoiceEntryType.WithPrice)
			{
				ChoiceEntryWithPrice _ce = (ChoiceEntryWithPrice)_entry;
				if (_ce.EnoughResources == false)
				{
					_is_enabled = false;
				}
				// only currency
				if (_ce.PriceCurrency.ToLower() == "premium")
				{
					_diamond = true;
					_premium = true;
				}

				if (_ce.PriceCurrency.ToLower() == "keys")
				{
					_diamond = false;
					_premium = true;
				}
			}
			else if (_entry.Type == EChoiceEntryType.WithMultiCondition)
			{
				ChoiceEntryWithMultiCondition _ce = (ChoiceEntryWithMultiCondition)_entry;
				if (_ce.CompareResult == false)
				{
					_is_enabled = false;
				}
			}
		}

		// AIReader and tester builds treat every entry as enabled.
		if (AIReader.Instance.isActive() || GameController.BuildForTesters)
		{
			_is_enabled = true;
		}

		if (_is_enabled || _from_premium_purchase)
		{
			if (_premium)
			{
				SoundC.Play(GameSoundE.B_DialogChoiceClickPremium);
			}
			else if (CurrentChoice.Type == EDialogChoiceType.Default)
			{
				SoundC.Play(GameSoundE.B_DialogChoiceClickRegular);
			}
			else
			{
				SoundC.Play(GameSoundE.B_DialogChoiceClickRegularTimer);
			}

			if (AnalyticsC.Instance.IsWaitingForFinishPremiumChoice())
			{
				// Analytics code: 2 after a purchase, 1 for a diamond-priced pick, 0 otherwise.
				int _res = ((!_from_premium_purchase) ? ((!_premium || !_diamond) ? 0 : 1) : 2);
				AnalyticsC.Instance.FinishPremiumChoice(_res);
			}

			// The first Play picks the branch. Outside AIReader, the second Play passes on from
			// that branch, so the chosen menu item is not paused on.
			FlowPlayer.Play(_id);

			if (!AIReader.Instance.isActive())
			{
				FlowPlayer.Play(0);
			}
			GameController.instance.NotificationC.UpdateAllNotifications();
			RandomChoiceTimer = 0;
		}
		else
		{
			// A disabled entry only clicks. Premium entries also open the buy window, with their
			// price or condition value.
			SoundC.Play(GameSoundE.M_DefaultClick);
			int _price_value = 0;
			if (_entry.Type == EChoiceEntryType.WithCondition)
			{
				ChoiceEntryWithCondition _ce = (ChoiceEntryWithCondition)_entry;
				_price_value = _ce.CompareValue;
			}
			else if (_entry.Type == EChoiceEntryType.WithPrice)
			{
				ChoiceEntryWithPrice _ce = (ChoiceEntryWithPrice)_entry;
				_price_value = _ce.PriceValue;
			}
			if (_premium)
			{
				UIC.BookUI.ShowBuyPremiumWindow(_diamond, _id, _price_value);
			}
		}
	}

	public bool GetLockEscapeHandlerState()
	{
		return UIC.BookUI.GetLockEscapeHandlerState();
	}

	public int GetCurrentChapterN()
	{
		return CurrentChapterIndex + 1;
	}

	/// <summary>
	/// Also clears the paid flag and saves a last-phrase snapshot carrying the new index.
	/// </summary>
	public void IncCurrentChapter()
	{
		CurrentChapterIndex++;
		Debug.Log("IncCurrentChapter " + CurrentChapterIndex);
		Debug.Log("IncCurrentChapter LoadData.AssetsGrid.Chapters.Count = " + LoadData.AssetsGridV2.Chapters.Count);
		LoadData.WasCurrentChapterPaid = false;
		SaveSnapshot(ESnapshotType.LastDialogPhrase);
	}

	#region OFFER RELATED

	/// <summary>
	/// Returns a fresh dictionary of current values; Add throws if the currency list repeats a
	/// name.
	/// </summary>
	public Dictionary<string, int> GetCurrenciesSnapshot()
	{
		Dictionary<string, int> _currencies_snapshot = new Dictionary<string, int>();
		List<string> _currencies_list = BC.GetBookCurrenciesVars();
		for (int i = 0; i < _currencies_list.Count; i++)
		{
			_currencies_snapshot.Add(_currencies_list[i], FlowPlayer.GetVariableValueByName(_currencies_list[i]));
		}
		return _currencies_snapshot;
	}
	#endregion

	/// <summary>
	/// _diamond = true => premium, false => keys
	/// </summary>
	public int GetPremCurrencyValue(bool _diamond)
	{
		// true reads "Currency.Premium", false reads "Currency.Keys".
		return _diamond ? FlowPlayer.GetVariableValueByName("Currency.Premium") : FlowPlayer.GetVariableValueByName("Currency.Keys");
	}

	private void Update()
	{
		if (!AIReader.Instance.isActive())
		{
			if (IsOpeningRightNow)
			{
				if (RandomChoiceTimer > 0)
				{
					// Redraws only when the whole-second ceiling changes. From 10.01 one 60 fps
					// frame gives 9.993, so 10 shows at once. When the ceiling reaches 0, a random
					// entry in 0..Entries.Length-1 is chosen.
					int _prev_second = Mathf.CeilToInt(RandomChoiceTimer);
					RandomChoiceTimer -= Time.deltaTime;
					int _new_second = Mathf.CeilToInt(RandomChoiceTimer);
					if (_prev_second != _new_second)
					{
						UIC.UpdateTimer(_new_second);
						if (_new_second == 0)
						{
							if (CurrentChoice != null)
							{
								int _rand_option_id = UnityEngine.Random.RandomRange(0, CurrentChoice.Entries.Length);
								ChooseChoiceEntryHandler(_rand_option_id);
							}
						}
					}
				}
			}
		}

		// Chapter play time accumulates whenever the book is open and chapter analytics exist,
		// including during AIReader playback.
		if (IsOpeningRightNow)
		{
			if (SaveLoad.Data.IsActiveChapter && SaveLoad.Data.ChapterAnalytics != null)
			{
				SaveLoad.Data.ChapterAnalytics.AddTimer(Time.deltaTime);
			}
		}

	}

	/// <summary>
	/// The choice header uses the first branch's speaker, so at least one branch is required.
	/// </summary>
	private void GenerateChoice(bool _regenerate)
	{
		//проблема с реалоадом
		List<AJObj> _choice_branches = !_regenerate ? CurrentFragmentBranchesInfo : LastFragmentBranchesInfoForRegeneratingChoice;

		string _spekaer_aid = _choice_branches[0].Properties.Speaker;
		string _spekaer_dkey = FlowPlayer.GetSpeakerDisplayName(_choice_branches[0].Properties.Speaker);
		string _spekaer = LocalizC.GetBookLocalizString(_spekaer_dkey);
		CurrentChoice = new DialogChoice(FlowPlayer.GetCurrentObjectTechId(), _choice_branches, GetPlayerName(), _spekaer, BC.GetCHMetaDataByAID(_spekaer_aid));

		if (NextChoiceIsWardrobe)
		{
			if (!AIReader.Instance.isActive())
			{
				BuildWardrobe(_choice_branches);
			}
			else
			{
				// AIReader does not show the wardrobe; it clears the flag and plays branch 0.
				NextChoiceIsWardrobe = false;
				FlowPlayer.Play(0);
			}
		}
		else
		{
			UIC.BuildDialogEntries(CurrentChoice);

			if (!AIReader.Instance.isActive())
			{
				if (CurrentChoice.Type == EDialogChoiceType.WithTimer)
				{
					// Timed choices start at 10.01 s so Update's first tick shows 10; AIReader
					// never starts the timer.
					RandomChoiceTimer = 10.01f;
				}
			}

		}
	}

	/// <summary>
	/// Branches and CurrentChoice.Entries are paired by position. Each entry gets a price (or -1)
	/// and an item number parsed from menu text such as "x/5", which gives 5. Text containing
	/// "Current" keeps -1.
	/// </summary>
	public void BuildWardrobe(List<AJObj> _branches)
	{
		List<WardrobeEntry> _new_wardrobe = new List<WardrobeEntry>();

		for (int i = 0; i < _branches.Count; i++)
		{

			string _raw_data = LocalizC.GetBookLocalizString(_branches[i].Properties.MenuText);

			int _current = -1;
			int _premium = -1;
			if (CurrentChoice.Entries[i].Type == EChoiceEntryType.WithPrice)
			{
				ChoiceEntryWithPrice _entry = (ChoiceEntryWithPrice)CurrentChoice.Entries[i];
				_premium = _entry.PriceValue;
			}

			// значит это НЕ кнопка, которая оставляет предмет такой же
			if (!_raw_data.Contains("Current"))
			{
				string[] _parsed_data = _raw_data.Split('/');
				int.TryParse(_parsed_data[1], out _current);

			}

			WardrobeEntry _pc_entry = new WardrobeEntry(_current, _premium);
			_new_wardrobe.Add(_pc_entry);
		}

		NextChoiceIsWardrobe = false;

		BuildedWardrobe = _new_wardrobe;
		// Clearing the choice stops Continue from being blocked while the wardrobe is open.
		CurrentChoice = null;
		UIC.BookUI.BuildWardrobe(_new_wardrobe);
	}

	public void WardrobeAcceptHandler(int _choice_n)
	{
		WardrobeEntry _entry = BuildedWardrobe[_choice_n];
		if (_entry.IsItPremium())
		{
			int _price = _entry.PriceInPremium;
			// Requires Currency.Premium to be at least the price; AIReader bypasses this.
			bool _is_available = CheckChoiceCondition("premium", _price, EChoiceEntryCompareType.MoreOrEqual);

			if (_is_available || AIReader.Instance.isActive())
			{
				CloseWardrobe(_choice_n);
			}
			else
			{
				UIC.BookUI.WardrobeSetVisibility(false);
				// When funds are short, the wardrobe is hidden and the buy window is opened for
				// this item number.
				UIC.BookUI.ShowBuyPremiumWindow(true, _choice_n, _price);
			}
		}
		else
		{
			CloseWardrobe(_choice_n);
		}
	}

	public bool IsWardrobeActive()
	{
		return BuildedWardrobe == null ? false : true;
	}

	/// <summary>
	/// Same two-step Play as a choice: pick the branch, then pass beyond it.
	/// </summary>
	public void CloseWardrobe(int _choice_n)
	{
		BuildedWardrobe = null;
		UIC.BookUI.WardrobeClose();
		FlowPlayer.Play(_choice_n);
		FlowPlayer.Play(0);
	}

	public void Continue()
	{
		// Does nothing while a choice is shown or before any BookID is set.
		if (CurrentChoice != null || BookID == null)
			return;

		// While a fragment is still being built, a tap completes it and does not advance.
		if (!AIReader.Instance.isActive() && UIC.BookUI.CheckFinalizationBuildingDialogFrag())
		{
			SoundC.Play(GameSoundE.B_PhraseClick);
			return;
		}

		SoundC.Play(GameSoundE.B_PhraseClick);
		// Zero or one branch plays on. More branches build a choice and consume the list.
		if (CurrentFragmentBranchesInfo == null || CurrentFragmentBranchesInfo.Count <= 1)
		{
			FlowPlayer.Play(0);
		}
		else
		{
			Debug.Log("!!! build _choice");
			GenerateChoice(false);
			CurrentFragmentBranchesInfo = null;
		}
	}

	/// <summary>
	/// Rebuilds offer UI for this book's active offer. Any delayed mode other than None opens the
	/// window, and invisible mode ties it to the main menu.
	/// </summary>
	private void CheckOfferExistence(DelayedOpenOfferModeE _mode)
	{
		BOfferGameData _active_offer = BOffersC.GetActiveOfferForThisBook(BookID);
		if (_active_offer == null)
		{
			return;
		}

		BuildExistedOffer(_active_offer.OfferID);
		if (_mode != DelayedOpenOfferModeE.None)
		{
			UIC.BookUI.OpenOfferWindow();
		}

		if (IsInvisibleModeActive())
		{
			UIC.BookUI.IsolateOfferWindowToMainMenu();
			GameController.instance.MenuUI.VisibleLightLoading(false);
		}
	}

	public void BuildExistedOffer(string _offer_id)
	{
		ActivateOffer(_offer_id, false);
	}

	public void ActivateNewOffer(string _offer_id)
	{
		ActivateOffer(_offer_id, true);
	}

	private void ActivateOffer(string _offer_id, bool _new)
	{
		// Existing offer UI is destroyed first, so one offer is shown at a time.
		if (!string.IsNullOrEmpty(ActiveOfferID))
		{
			UIC.BookUI.DestroyOffersUI();
		}
		ActiveOfferID = _offer_id;
		UIC.BookUI.GenerateUIForOffers(_offer_id, _new);
	}

	public void DeactivateActiveOffer(string _book_id)
	{
		// Calls for other books are ignored. In invisible mode the book exists only for the offer,
		// so it is closed entirely.
		if (BookID != _book_id)
		{
			return;
		}

		ActiveOfferID = string.Empty;

		if (IsInvisibleModeActive())
		{
			CloseOfferDuringInvisibleMode();
			return;
		}

		if (UIC != null && UIC.BookUI != null)
		{
			UIC.BookUI.DestroyOffersUI();
		}
	}

	public void InitializeOfferPurchase()
	{
		// Assumes this book has an active offer; the purchase starts only after the internet check
		// passes.
		BOfferGameData _active_offer = BOffersC.GetActiveOfferForThisBook(BookID);
		BOffer _offer_sdata = BOffersC.GetOfferDataForActiveBook(_active_offer.OfferID);

		if (_offer_sdata == null)
		{
			Debug.LogError("InitializeOfferPurchase error, offer isn't exist");
			return;
		}

		GameController.instance.ActionThroughCheckingInternet(() =>
		{
			ShopInfo.ActivatePurchaseHandler(EShopSection.Offers, _offer_sdata.PriceID, PurchaseSourceEnum.BookOfferWindow);
		}, true);
	}

	/// <summary>
	/// Clears BookID, invisible mode and the session flag, so the next real open is a full first
	/// launch.
	/// </summary>
	public void CloseOfferDuringInvisibleMode()
	{
		CloseBook(false);
		ClearLastBook();
		SetInvisibleModeState(false);
		SetDelayedOfferMode(DelayedOpenOfferModeE.None);
		WasOpenedInThisSession = false;

	}

	public void OfferSuccessPurchaseHandler()
	{
		BOfferGameData _odata = BOffersC.GetActiveOfferForThisBook(BookID);

		// When the book is visible, rewards go through the flow player as instructions; otherwise
		// they are added to the saved snapshot. Both paths end in FinalizeOfferPurchase.
		if (!IsInvisibleModeActive())
		{
			BOfferResult _result = _odata.CalculatedResults;
			for (int i = 0; i < _result.Currencies.Count; i++)
			{
				string _art_currency_name = BC.ConvertLowerCurNameToArticyName(_result.Currencies[i]);
				int _currency_value_to_set = _result.CalculatedValues[i];
				// A currency "X" with value 5 yields "X += 5;".
				string _raw_instr = string.Format("{0} += {1};", _art_currency_name, _currency_value_to_set.ToString());
				AInstruction _ainstr = new AInstruction(_raw_instr);
				FlowPlayer.ApplyInstruction(_ainstr);
			}

			// Reloading the choice and resaving make the shown choice and the stored resume point
			// reflect the new amounts.
			ReloadChoiceIfItsActive();
			ResaveSnapshotAfterPurchase();
			UpdateCurrenciesValues();
		}
		else
		{
			ApplyOfferResourcesThroughSLController(_odata);
		}

		FinalizeOfferPurchase(_odata);
	}

	/// <summary>
	/// SLC - SAVE LOAD CONTROLLER
	/// </summary>
	public void ApplyOfferResourcesThroughSLController(BOfferGameData _gdata)
	{
		// Adds each reward to the matching variable of the saved last-phrase snapshot and writes
		// the book data back. Names not present are logged and skipped, and the snapshot must
		// exist.
		BOfferResult _result = _gdata.CalculatedResults;

		//достаем данные о книге	
		BookLoadData _book_data = SaveLoad.GetBookData(_gdata.BookID);
		StorySnapshot _snapshot = _book_data.GetSnapshot(ESnapshotType.LastDialogPhrase);

		for (int i = 0; i < _result.Currencies.Count; i++)
		{
			string _art_currency_name = BC.ConvertLowerCurNameToArticyName(_result.Currencies[i]);
			int _currency_value_to_add = _result.CalculatedValues[i];

			if (_snapshot.GlobalVariables.ContainsKey(_art_currency_name))
			{
				int _current_value = _snapshot.GlobalVariables[_art_currency_name];
				Debug.Log(_art_currency_name + " : " + _current_value +" "+_currency_value_to_add);
				_snapshot.GlobalVariables[_art_currency_name] = _current_value + _currency_value_to_add;
				Debug.Log(_art_currency_name + " = "+  _snapshot.GlobalVariables[_art_currency_name]);
			}
			else
			{
				Debug.LogError("impossible to find variable after offer purchase");
			}
		}

		_book_data.SetSnapshot(ESnapshotType.LastDialogPhrase, _snapshot);
		SaveLoad.SetBookData(_gdata.BookID, _book_data);
	}

	private void FinalizeOfferPurchase(BOfferGameData _gdata)
	{
		GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("SuccessfulOfferPurchaseText"), Localiz.G("SuccessfulOfferButtonText"));
		// Remaining seconds are the offer's finish ticks minus now. Active time is the offer timer
		// minus that, so a 3600 s timer with 1200 s left reports 2400.
		int _time_in_open_s = Mathf.RoundToInt((float)(new TimeSpan(_gdata.FinishDT - DateTime.Now.Ticks)).TotalSeconds);
		BOffer _sgdata = BOffersC.GetOfferDataForActiveBook(_gdata.OfferID);
		int _time_while_was_active_s = _sgdata.Timer - _time_in_open_s;
		AnalyticsC.Instance.SendBookOfferBoughtEvent(BookID, GetCurrentChapterN(), _gdata.OfferID, _gdata.SystemName, _time_while_was_active_s);
	}

}
