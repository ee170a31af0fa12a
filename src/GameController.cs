/*
 * Runs start-up and the prompts that follow it. Start prepares sound, localisation and the loading
 * screen, then passes an internet check and fetches the book catalogue. Only inside that callback
 * does it set up saves, A/B tests, analytics, keys, offers and menus, before it shows the
 * first-story chooser or resumes the last book. A book ID taken from a Facebook app link is kept
 * in a private field and later steers the first-story and gender flows. The rate, social, push,
 * gender and reward steps read and set flags in DataC.Data.Stats, so each one runs a limited
 * number of times.
 */
using System;
using DevToDev;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class GameController : MonoBehaviour 
{

    public static bool BuildForTesters = false;
    public static bool AllowSkipChapterByHomeButton = false;

    public static bool LoadLocalStoriesJSON = false;

    public static GameController instance;

    public MenuUIController MenuUI;
    public SaveLoadSystem DataC;
    public BookController BookC;
    public LocalizController LocalizC;
    public ExternalController ExternalC;
    public AnalyticsC AnalyticsC;
    public AdController AdControl;
    public ServerManager ServerM;
    public BundlesController BundlesC;
    public KeysController KeysC;
    public NotificationsController NotificationC;
    public SoundController SoundC;
    public GPGController GPGC;
    public BookOffersController BOffersC;
    public EngagementController EngagementC;

    private DTDEditor.DevToDevSDK DTD_SDK;

    public static int BuildNumber = 46;

    /// <summary>
    /// Order matters: AskAboutPushTrigger casts the value to an index into its three prompt texts,
    /// so RestoringKeys uses the first text and NewBooks the third.
    /// </summary>
    public enum AskAboutPushTypeE
    {
        RestoringKeys,
        RestoringDiamonds,
        NewBooks
    }

    /// <summary>
    /// Set only when push consent is granted automatically on the first iOS launch;
    /// CheckMeasureConsent reads and clears it so the delayed measurement runs once.
    /// </summary>
    public bool WeNeedToMeasureNotifyConsent = false;

    #region Unity methods

    void Start() 
    {
        if (instance == null)
        {
            instance = this;
        } else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }


        DTD_SDK = FindObjectOfType<DTDEditor.DevToDevSDK>();
        DTD_SDK.Init();

        WriteTimeSinceLaunchInConsole("0");

        MenuUI.GameLoadingUI.Open();
        MenuUI.PreBookUI.Init();

        Application.targetFrameRate = 60;

        ShopInfo.Init();

        LocalizC.Init();

        SoundC.Init();
        WriteTimeSinceLaunchInConsole("1");

        MenuUI.GameLoadingUI.SetLoadingLevel(0.2f);
        // The rest of start-up runs only after the internet check passes, or after the player
        // retries from the error window; _need_loading is false here.
        ActionThroughCheckingInternet(()=>
        {
            MenuUI.GameLoadingUI.SetLoadingLevel(0.3f);

            WriteTimeSinceLaunchInConsole("2");

            TimersController.Instance.GetLocalServerUTCOffset();
            AdControl.Init();

            // All setup that depends on saves lives in this success callback, because the A/B
            // tests read ServerM.JSONData, which is filled by this fetch.
            ServerM.GetIndexBooksData(MenuUI.GameLoadingUI, (_genres) =>
            {
                WriteTimeSinceLaunchInConsole("3");

                AB_Controller.Init(ServerM.JSONData.ABTests);

                // Save data must load before the engagement, A/B user data, sound settings and
                // keys steps below, which all read DataC.Data or DataC.Keys.
                DataC.Init();

                EngagementC.Init(DataC.Data.Stats.LastSessions);

                AB_Controller.LoadUserData(DataC.Data.ABTestsData);

                SoundC.UpdateSoundStatesFromSettings(DataC.Data.Settings.SoundIsEnable);

                WriteTimeSinceLaunchInConsole("4");

                NotificationC.Init();

                MenuUI.GameLoadingUI.SetLoadingLevel(0.85f);
                AnalyticsC.Init();

                GPGC.Initialize(DataC.CloudSaveLoaded);

                WriteTimeSinceLaunchInConsole("5");
                KeysC.Init();
                KeysC.CheckKeysCount(DataC.Keys, 0, true);

                BOffersC.Init(DataC.Data.OffersData);

                MenuUI.Init();

                BookC.Init();

                WriteTimeSinceLaunchInConsole("6");
                MenuUI.GameLoadingUI.SetLoadingLevel(0.9f);

                CheckAskPushAfterLaunch();

                // Slot 0 of the genres list is overwritten with the player's recent books before
                // the menu is filled, so the list must hold at least one entry.
                _genres[0] = DataC.GetRecentBooks();
                instance.MenuUI.FillGenresList(_genres);

                MenuUI.GameLoadingUI.SetLoadingLevel(0.95f);

                ShopInfo.SetReadyStateToRecoveringPurchases();


                WriteTimeSinceLaunchInConsole("7");

                CheckOpenAskGenderWindow();

                WriteTimeSinceLaunchInConsole("8");

                // New players get the first-story chooser; returning players get the menu and,
                // where allowed, their last book.
                if (!DataC.Data.Stats.PlayerHasChosenFirstStory)
                {
                    WriteTimeSinceLaunchInConsole("9.1");
                    MenuUI.GameLoadingUI.OpenChooseFirstStoryWindow();

                    // In "only paradise" mode the chooser opens and is answered with 1 at once,
                    // which picks Paradise_1 unless a deep-link book ID overrides it.
                    if (ServerM.JSONData.ChooseFirstStoryMode == "only paradise")
                    {
                        ChooseFirstStoryHandler(1);
                    }
                }
                else
                {
                    WriteTimeSinceLaunchInConsole("9.2");
                    MenuUI.GameLoadingUI.Close();

                    LoadLastBook();

                    NotificationC.UpdateAllNotifications();

                    if (DTD_SDK != null)
                    {
                        if (BuildForTesters)
                        {
                            DataC.Data.Stats.PlayerConfirmedPush = true;
                        }

                        DTD_SDK.InitPush();
                    }
                }
            },
            (_error)=>
            {
                // A catalogue failure at launch is fatal: the error window's callback quits the
                // app.
                MenuUI.OpenDowloadBundleError(_error, ()=>
                {
                    Application.Quit();
                });
            });
        },
        false);

    }

    /// <summary>
    /// Reads target_url from the app-link result and keeps everything from "BookID" onward, with
    /// "BookID=" removed; a link ending in BookID=Lis_1 stores Lis_1. The value is read later by
    /// ChooseFirstStoryHandler and ChooseGenderHandler.
    /// </summary>
    public void DeepLinkActivated(IAppLinkResult _result)
    {
        if (_result != null && _result.ResultDictionary != null && _result.ResultDictionary.ContainsKey("target_url"))
        {
            string url = (string) _result.ResultDictionary["target_url"];

            Debug.Log("Facebook deep link activated " + url);

            int idIdx = url.IndexOf("BookID");
            if (idIdx != -1)
            {
                string idStr = url.Substring(idIdx, url.Length - idIdx);
                idStr = idStr.Replace("BookID=", string.Empty);

                _DeepLinkFirstBookID = idStr;

                Debug.Log("Facebook deep link book_id = " + idStr);
            }

        }

    }

    public void OpenMarketPage()
    {
        if (GetPlatform() == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=com.welrazo.stories");
        } else 
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
        }
    }

    private string _DeepLinkFirstBookID = null;

    /// <summary>
    /// Resumes the last opened story only if its current chapter was paid, that chapter is within
    /// the available count or the player has VIP, and the book is ready for this client. With no
    /// last story, a player who chose a first story but never started it is sent into it.
    /// </summary>
    private void LoadLastBook()
    {
        string lastBookId = DataC.Data.Stats.LastOpenedStoryID;
        if (!string.IsNullOrEmpty(lastBookId))
        {
            BookLoadData _bookData = DataC.GetBookData(lastBookId);

            if (_bookData.WasCurrentChapterPaid)
            {
                // The snapshot index is zero-based, so index 4 becomes chapter 5: with 5 chapters
                // available it resumes, and with 4 and no VIP it does not.
                int _currentChapterNum = _bookData.GetSnapshot(ESnapshotType.LastDialogPhrase).CurrentChapterIndex +
                                         1;
                bool _VIP_state = ShopInfo.GetVIPSubscriptionState();
                AvailableBookInfo _book_info = instance.ServerM.getBookInfoByID(lastBookId);
                if (_book_info == null)
                    return;

                int _available_chapter_count = _book_info.Profile.GetAvailableChaptersCount(_VIP_state);

                if (_VIP_state ||
                    _currentChapterNum <= _available_chapter_count)
                {
                    if (_book_info.IsReadyForThisClientVersion)
                    {
                        MenuUI.PreBookUI.Open(lastBookId, false);
                        MenuUI.PreBookUI.ContinueHandler(1f);
                    }
                }
            }
        } else if (DataC.Data.Stats.PlayerHasntStartedFirstStory)
        {
            MenuUI.PreBookUI.Open(DataC.Data.Stats.PlayerFirstStory, false);
            MenuUI.PreBookUI.LoadNextChapter(true);
        }
    }

    #endregion

    public void WriteTimeSinceLaunchInConsole(string _id)
    {
    }

    /// <summary>
    /// Keys and subscription state are re-synced first; then any open book is closed and cleared
    /// before LoadLastBook reopens whatever the new data names.
    /// </summary>
    public void UpdateGameStateAfterCloudDataLoaded()
    {
        Debug.Log("UpdateGameStateAfterCloudDataLoaded");
        KeysC.CheckKeysCount(DataC.Keys, 0, true);
        ShopInfo.UpdateSubscriptionState(ShopInfo.GetVIPSubscriptionState());

        BookC.CloseBook(true);
        BookC.ClearLastBook();
        LoadLastBook();
    }

    /// <summary>
    /// Re-fetches the catalogue without a loading screen and refills the genre list; an open book
    /// preview is reloaded so it shows the new data, and fetch errors are ignored.
    /// </summary>
    public void UpdateJSONInfo()
    {
        ActionThroughCheckingInternet(() =>
        {
            ServerM.GetIndexBooksData(null, (_genres) =>
            {
                instance.MenuUI.FillGenresList(_genres);
                if (MenuUI.PreBookUI.isOpened())
                {
                    MenuUI.PreBookUI.Reload();
                }

            }, (_error) =>
            {

            });
        }, true);
    }

    /// <summary>
    /// Only tester builds can be in debug mode; there the PlayerPrefs key DBGState defaults to 1,
    /// so debug stays on until a different value is stored.
    /// </summary>
    public bool IsDBGModeActive()
    {
        if (BuildForTesters)
        {
            return (PlayerPrefs.GetInt("DBGState", 1) == 1);
        }

        return false;
    }

    public bool IsCheater()
    {
        if (DataC == null || DataC.Data == null || DataC.Data.Stats == null)
        {
            return false;
        }

        return DataC.Data.Stats.MadeFakePurchases;
    }

    private IEnumerator TestUpdateSubscriptionCoroutine()
    {
        DataC.Data.VIPSubscriptionState = false;

        yield return null;
    }

    /// <summary>
    /// Runs _handler when the internet check succeeds. On failure it shows the internet error
    /// window and runs _handler directly if the window reports true, or drops it if false.
    /// </summary>
    public void ActionThroughCheckingInternet(Action _handler, bool _need_loading = true)
    {
        ExternalC.LightCheckInternetWrapper(() =>
        {
            _handler();
        }, () =>
        {
            MenuUI.ShowInternetErrorWindow((state) =>
            {
                if (state)
                {
                    _handler();
                }
            });
        }, _need_loading);
    }

    /// <summary>
    /// _book 0 picks Shism_1 and any other value picks Paradise_1. A stored deep-link ID overrides
    /// both, and an ID the catalogue does not know falls back to Paradise_1. The choice is saved to
    /// stats and analytics before the tutorial starts and the first chapter loads.
    /// </summary>
    public void ChooseFirstStoryHandler(int _book)
    {
        DataC.Data.Stats.PlayerHasChosenFirstStory = true;

        MenuUI.GameLoadingUI.CloseChooseFirstStoryWindow();
        MenuUI.GameLoadingUI.Close();

        string _id = (_book == 0) ? ("Shism_1") : ("Paradise_1");

        if (!string.IsNullOrEmpty(_DeepLinkFirstBookID))
        {
            _id = _DeepLinkFirstBookID;
        }

        AvailableBookInfo _b = ServerM.getBookInfoByID(_id);

        if (_b == null)
        {
            _id = "Paradise_1";
        }

        DataC.Data.Stats.PlayerFirstStory = _id;

        global::AnalyticsC.Instance.SetFirstBookSegmentation(_id);
        global::AnalyticsC.Instance.BeginTutorial();

        DataC.StartTutorial(_id);

        MenuUI.PreBookUI.Open(_id, false);
        MenuUI.PreBookUI.LoadNextChapter(true);

    }

    /// <summary>
    /// Must be run through StartCoroutine; it waits _time seconds of scaled game time, then invokes
    /// _act.
    /// </summary>
    public IEnumerator DelaySmth(Action _act, float _time)
    {
        yield return new WaitForSeconds(_time);
        _act();

        yield return null;
    }

    public void SwitchAudioListener(bool _state)
    {
        FindObjectOfType<AudioListener>().enabled = _state;
    }

    /// <summary>
    /// When the app pauses while no book is loading, a player who opened a book this session and
    /// left it mid-chapter triggers a left-book analytics event. Notifications are refreshed
    /// whenever NotificationC exists.
    /// </summary>
    public void OnApplicationPause()
    {
        if (BookC != null)
        {
            if (BookC.IsOpeningRightNow)
            {
                if (BookC.GetBookLoadData().WasCurrentChapterPaid)
                {
                }
            }
            else
            {
                if (BookC.WasOpenedInThisSession)
                {
                    if (BookC.WasClosedInTheChapterMiddleLastTime)
                    {
                        global::AnalyticsC.Instance.SendLeftBookEvent(EPlayerLeftBookType.PlayerLeftStoryInTheMOC,
                            DataC.Data.Stats, string.Empty);
                    }
                }
            }
        }

        if (NotificationC != null)
        {
            NotificationC.UpdateAllNotifications();
        }
    }

    /// <summary>
    /// Keyboard shortcuts: G and H change the second ChangeCurrencies amount by -1 and +1, U
    /// re-fetches the catalogue, and X plans offer purchase recovery.
    /// </summary>
    void Update() 
    {
        if (Input.GetKeyUp(KeyCode.G))
        {
            DataC.ChangeCurrencies(0, -1, true);
        }
        if (Input.GetKeyUp(KeyCode.H))
        {
            DataC.ChangeCurrencies(0, 1, true);
        }
        if (Input.GetKeyUp(KeyCode.U))
        {
            UpdateJSONInfo();
        }

        if (Input.GetKeyUp(KeyCode.X))
        {
            BOffersC.PlanPurchaseOfferRecovering();
        }

    }

    #region Open gender window
    /// <summary>
    /// Shown on every launch while the server's AskGenderMode is "enabled" and no gender has been
    /// chosen; a saved flag makes sure the analytics event is sent only once.
    /// </summary>
    public void CheckOpenAskGenderWindow()
    {
        if (ServerM.JSONData.AskGenderMode == "enabled" && !DataC.Data.Stats.PlayerHasChosenGender)
        {
            if (!DataC.Data.Stats.AskGenderEventWasSent)
            {
                global::AnalyticsC.Instance.AskGenderEvent();
                DataC.Data.Stats.AskGenderEventWasSent = true;
            }

            MenuUI.OpenAskGenderWindow(ServerM.JSONData.AskGenderNotice);
        }
    }

    /// <summary>
    /// A female answer gets an explanation unless the deep-link book is Lis_1; any other answer
    /// gets one only when it is Lis_1, so "male" with no deep link shows nothing. Data is saved
    /// here only if the first story has already been chosen.
    /// </summary>
    public void ChooseGenderHandler(string _result)
    {
        Debug.Log("ChooseGenderHandler " + _result);
        if (_result == "female")
        {
            if (string.IsNullOrEmpty(_DeepLinkFirstBookID) || _DeepLinkFirstBookID != "Lis_1")
            {
                MenuUI.OpenInformationWindow(Localiz.G("ChooseGenderExplanationForFemale"),
                    Localiz.G("ChooseGenderButtonOk"), null);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(_DeepLinkFirstBookID) && _DeepLinkFirstBookID == "Lis_1")
            {
                MenuUI.OpenInformationWindow(Localiz.G("ChooseGenderExplanationForMale"), Localiz.G("ChooseGenderButtonOk"), null);

            }
        }

        DataC.Data.Stats.PlayerHasChosenGender = true;
        DataC.Data.Stats.PlayerGender = _result;

        global::AnalyticsC.Instance.UpdateAnalyticsSegmentation();

        if (DataC.Data.Stats.PlayerHasChosenFirstStory)
        {
            DataC.Save();
        }

        MenuUI.CloseAskGenderWindow();
    }

    #endregion
    

    /// <summary>
    /// One-time reward: the flag is set before the currencies change, so repeated calls return
    /// early; the first ChangeCurrencies amount grows by 10.
    /// </summary>
    public void GiveRewardForSocialNetworks()
    {
        if (DataC.Data.Stats.PlayerHasGotRewardForSocialNetworks)
        {
            return;
        }

        DataC.Data.Stats.PlayerHasGotRewardForSocialNetworks = true;

        DataC.ChangeCurrencies(10, 0, false);
        MenuUI.OpenInformationWindow(Localiz.G("SocialNetworkResult"), string.Empty, null);
    }

    /// <summary>
    /// Follows the same one-time pattern and shows the same message as the social reward, but has
    /// its own flag.
    /// </summary>
    public void GiveRewardForiOSNotificationsEnabling()
    {
        if (DataC.Data.Stats.PlayerHasGotRewardForNotificationsEnabled)
        {
            return;
        }

        DataC.Data.Stats.PlayerHasGotRewardForNotificationsEnabled = true;

        DataC.ChangeCurrencies(10, 0, false);
        MenuUI.OpenInformationWindow(Localiz.G("SocialNetworkResult"), string.Empty, null);
    }

    #region Ask About X Triggers

    /// <summary>
    /// The threshold is the server's chapter count, or 5 if that is 0 or less. There is no prompt
    /// once the player has answered, before the threshold, or after two cancels: with threshold 5,
    /// 4 chapters returns early, while 5 chapters and one cancel prompts. On iOS either answer
    /// counts as answered.
    /// </summary>
    public void AskAboutRateTrigger()
    {
        int _chapter_count = ServerM.JSONData.AB_AskRateWindowChapterN;

        if (_chapter_count <= 0)
        {
            _chapter_count = 5;
        }

        if (DataC.Data.Stats.PlayerConfirmedRate)
        {
            return;
        }

        if (DataC.Data.Stats.ChaptersFromAskRate < _chapter_count
            || DataC.Data.Stats.RateWindowCancelCount >= 2)
        {
            return;
        }

        if (GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            MenuUI.OpenAskWindow(Localiz.G("RateWindowText"), (_result) =>
            {
                if (DataC.Data.Stats.RateWindowCancelCount == 0)
                {
                    AnalyticsC.SendPrimaryAskRateEvent(_result, _chapter_count);
                }

                DataC.Data.Stats.PlayerConfirmedRate = true;

                if (_result)
                {
                    AppraterScript.ShowRaterPopup();
                }
            }, new string[2] { Localiz.G("RateWindowButtonRate"), Localiz.G("RateWindowButtonLater") });
        } else if (GetPlatform() == RuntimePlatform.Android)
        {
            MenuUI.OpenRateAndroidWindow();
        }
    }

    /// <summary>
    /// Any Android result, positive or not, marks rating as answered.
    /// </summary>
    public void AndroidRateResult(bool _result)
    {
        Debug.Log("AndroidRateResult " + _result);
        DataC.Data.Stats.PlayerConfirmedRate = true;
    }

    /// <summary>
    /// Shows the social window once, after ChaptersFromAskSocial reaches at least 4.
    /// </summary>
    public void AskAboutSocialTrigger()
    {
        if (DataC.Data.Stats.PlayerWasShownSocial)
        {
            return;
        }

        if (DataC.Data.Stats.ChaptersFromAskSocial < 4)
        {
            return;
        }

        MenuUI.ShowSocialNetworksWindow();

        DataC.Data.Stats.PlayerWasShownSocial = true;
    }

    /// <summary>
    /// Runs at launch. Android always grants push consent without a prompt; iOS does so only in the
    /// FirstLaunch A/B group, and then also flags the consent for delayed measurement.
    /// </summary>
    public void CheckAskPushAfterLaunch()
    {
        if (DataC.Data.Stats.PlayerConfirmedPush)
        {
            return;
        }

        if (GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            if (AB_Controller.GetABNotifyWindowLocation() == AB_NotifWindowLocationValues.FirstLaunch)
            {
                DataC.Data.Stats.PlayerConfirmedPush = true;
                NotificationC.UpdateAllNotifications();

                if (DTD_SDK != null)
                {
                    DTD_SDK.InitPush();
                }

                WeNeedToMeasureNotifyConsent = true;
            }
        } else if (GetPlatform() == RuntimePlatform.Android)
        {
            DataC.Data.Stats.PlayerConfirmedPush = true;
            NotificationC.UpdateAllNotifications();

            if (DTD_SDK != null)
            {
                DTD_SDK.InitPush();
            }
        }
    }

    public void CheckMeasureConsent()
    {
        if (WeNeedToMeasureNotifyConsent)
        {
            StartCoroutine(StartDelayedNotificationsStateCheck());
            WeNeedToMeasureNotifyConsent = false;
        }
    }

    /// <summary>
    /// Waits 3 seconds, then reports whether notifications are enabled and allowed, tagged with the
    /// A/B location name.
    /// </summary>
    IEnumerator StartDelayedNotificationsStateCheck(bool _fake_choice = false)
    {
        yield return new WaitForSeconds(3f);

        bool _enabled = NotificationC.IsNotificationsEnabled();
        bool _allowed = NotificationC.IsNotificationsAllowed();

        AnalyticsC.SendMeasureNotificationsEvent(_enabled, _allowed,
            AB_Controller.GetABNotifyWindowLocation().ToString());

        Debug.Log("!!! MeasureNotificationConsent " + _enabled + " " + _allowed);

        yield return null;
    }

    /// <summary>
    /// On iOS it builds the prompt by inserting the type's text into a generic pattern, unless push
    /// is already confirmed or the FirstLaunch group already handled it at launch. _handler is
    /// invoked only on Android, where no prompt is shown.
    /// </summary>
    public void AskAboutPushTrigger(AskAboutPushTypeE _type, System.Action _handler = null)
    {
        if (GetPlatform() == RuntimePlatform.IPhonePlayer)
        {
            if (DataC.Data.Stats.PlayerConfirmedPush)
            {
                return;
            }

            if (AB_Controller.GetABNotifyWindowLocation() == AB_NotifWindowLocationValues.FirstLaunch)
            {
                return;
            }

            string[] _types_strs = {
                                    Localiz.G("AskAboutPushText1"),
                                    Localiz.G("AskAboutPushText2"),
                                    Localiz.G("AskAboutPushText3")
                                    };

            const string _pattern = "AskAboutPushGenericPattern";

            string _texttype = _types_strs[(int)_type];

            string _texttofinal = string.Format(Localiz.G(_pattern), _texttype);

            MenuUI.OpeniOSAskNotificationsWindow(_texttofinal);

        } else if (GetPlatform() == RuntimePlatform.Android)
        {
            if (_handler != null)
            {
                _handler();
            }
        }
    }

    /// <summary>
    /// A yes confirms push, refreshes notifications, starts the push SDK and grants the one-time
    /// reward after 5 seconds; a no changes nothing, so AskAboutPushTrigger can prompt again.
    /// </summary>
    public void AskiOSPushNotificationsHandler(bool _result)
    {
        if (_result)
        {
            DataC.Data.Stats.PlayerConfirmedPush = true;
            NotificationC.UpdateAllNotifications();

            if (DTD_SDK != null)
            {
                DTD_SDK.InitPush();
            }

            StartCoroutine(DelaySmth(GiveRewardForiOSNotificationsEnabling, 5f));
        }
    }

    #endregion

    /// <summary>
    /// The macOS and Windows editors report Android, so editor play follows the Android branches;
    /// every other platform is returned unchanged.
    /// </summary>
    public static RuntimePlatform GetPlatform()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return RuntimePlatform.Android;
        }

        return Application.platform;
    }
}
