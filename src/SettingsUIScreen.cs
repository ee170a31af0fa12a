/*
 * Drives the settings window. Open copies the saved settings into a private SettingsData. The
 * sound and music toggles change only that copy and its switcher visuals until Save stores it
 * through DataC.UpdateSettings and applies sound. Close on its own drops those changes. In tester
 * builds, extra buttons toggle debug and VIP modes (saved at once), reset progress, clear the
 * bundle cache, or move the last opened book back to a finished chapter. Update clears the tester
 * result label when its timer runs out. Handlers that use InternalSettings need Open to have run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsUIScreen : MonoBehaviour {

    public GameObject RootGO;

    /// <summary>
    /// Both switchers must have children named "OffState" and "OnState".
    /// </summary>
    public Transform SoundSwithcer;
    public Transform MusicSwithcer;

    public Text TesterSwitchDBGButtonText;
    public Text TesterSwitchVIPButtonText;

    /// <summary>
    /// Working copy of the settings; it is null until the first Open and recreated on each Open.
    /// </summary>
    private SettingsData InternalSettings;
    private bool isOpenedState = false;

    public Text TesterResultLabel;
    public InputField TesterChapterNInput;
    /// <summary>
    /// Seconds left before Update blanks TesterResultLabel.
    /// </summary>
    private float TesterResultTimer = 0.0f;

    public void Open()
    {
        SoundC.Play(GameSoundE.M_OpenSettingsClick);
        this.RootGO.SetActiveRecursively(true);

        // A fresh copy on every Open discards toggles left unsaved from an earlier opening.
        InternalSettings = new SettingsData();
        InternalSettings.SoundIsEnable = GameController.instance.DataC.Data.Settings.SoundIsEnable;
        InternalSettings.MusicIsEnable = GameController.instance.DataC.Data.Settings.MusicIsEnable;
        InternalSettings.LangIsEnglish = GameController.instance.DataC.Data.Settings.LangIsEnglish;
        InternalSettings.TesterModeDBGState = GameController.instance.DataC.Data.Settings.TesterModeDBGState;
        InternalSettings.TesterModeVIPState = GameController.instance.DataC.Data.Settings.TesterModeVIPState;

        // Non-tester builds hide TestersBlock; the tester button labels are refreshed only in
        // tester builds.
        if (!GameController.BuildForTesters)    
        {
            RootGO.transform.Find("TestersBlock").gameObject.SetActive(false);
        }
        else
        {
            this.TesterUpdateDBGMode();
            this.TesterUpdateVIPMode();
        }

        HelpUI.ChildTxt(RootGO.transform.Find("RestorePurchasesButton"), "Text").text = Localiz.G("SettingsRestoreButton");
        HelpUI.ChildTxt(RootGO.transform.Find("AcceptButton"), "Text").text = Localiz.G("SettingsAcceptButton");
        HelpUI.ChildTxt(RootGO.transform.Find("ClearProgress"), "Text").text = Localiz.G("SettingsCleanProgressButton");
        HelpUI.ChildTxt(RootGO.transform.Find("CleanCache"), "Text").text = Localiz.G("SettingsCleanCacheButton");

        this.UpdateMusicSwitcher();
        this.UpdateSoundSwithcer();

        Debug.Log("dtd id: " + DevToDev.Analytics.DeviceId);

        Debug.Log("notify consent: " + GameController.instance.NotificationC.IsNotificationsAllowed());

        isOpenedState = true;
    }

    #region base settings controlling

    /// <summary>
    /// Changes only the working copy; nothing is stored until Save.
    /// </summary>
    public void SwitchSoundHandler()
    {
        SoundC.Play(GameSoundE.M_DefaultClick);
        this.InternalSettings.SoundIsEnable = !this.InternalSettings.SoundIsEnable;
        this.UpdateSoundSwithcer();
    }

    public void SwitchMusicHandler()
    {
        SoundC.Play(GameSoundE.M_DefaultClick);
        this.InternalSettings.MusicIsEnable = !this.InternalSettings.MusicIsEnable;
        this.UpdateMusicSwitcher();
    }

    /// <summary>
    /// Only shows an explanation window; no restore request is made here.
    /// </summary>
    public void RestorePurchasesHandler()
    {
        SoundC.Play(GameSoundE.M_DefaultClick);
        GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("AndroidRecoveringPurchasesExplanation"), string.Empty, null);
    }

    public void ConnectGameCenterHandler()
    {
        SoundC.Play(GameSoundE.M_DefaultClick);
    }

    private void UpdateMusicSwitcher()
    {
        // Exactly one of the two state children is active at a time.
        this.MusicSwithcer.Find("OffState").gameObject.SetActive(!this.InternalSettings.MusicIsEnable);
        this.MusicSwithcer.Find("OnState").gameObject.SetActive(this.InternalSettings.MusicIsEnable);
    }

    private void UpdateSoundSwithcer()
    {
        this.SoundSwithcer.Find("OffState").gameObject.SetActive(!this.InternalSettings.SoundIsEnable);
        this.SoundSwithcer.Find("OnState").gameObject.SetActive(this.InternalSettings.SoundIsEnable);
    }
    #endregion

    #region Devs

    /// <summary>
    /// Unlike sound, this mode is stored immediately, and UpdateJSONInfo runs after the new state
    /// is stored.
    /// </summary>
    public void TesterSwitchDBGMode()
    {
        InternalSettings.TesterModeDBGState = !InternalSettings.TesterModeDBGState;
        // The whole working copy is passed, so any pending sound or music toggle is stored along
        // with it.
        GameController.instance.DataC.UpdateSettings(InternalSettings);
        GameController.instance.UpdateJSONInfo();
        this.TesterUpdateDBGMode();
    } 

    private void TesterUpdateDBGMode()
    {
        TesterSwitchDBGButtonText.text = Localiz.G(InternalSettings.TesterModeDBGState ? "SettingsDisableDbgMode" : "SettingsEnableDbgMode") ;
    }

    /// <summary>
    /// Stored immediately and passed on to ShopInfo.UpdateSubscriptionState.
    /// </summary>
    public void TesterSwitchVIPMode()
    {
        InternalSettings.TesterModeVIPState = !InternalSettings.TesterModeVIPState;
        this.TesterUpdateVIPMode();

        GameController.instance.DataC.UpdateSettings(InternalSettings);

        ShopInfo.UpdateSubscriptionState(InternalSettings.TesterModeVIPState);
    }

    private void TesterUpdateVIPMode()
    {
        TesterSwitchVIPButtonText.text = Localiz.G(InternalSettings.TesterModeVIPState ? "SettingsDisableVIP" : "SettingsEnableVIP");
    }
    #endregion

    /// <summary>
    /// Stores the copy first, then passes only the sound flag on; music is not handed to SoundC
    /// here.
    /// </summary>
    public void Save()
    {
        GameController.instance.DataC.UpdateSettings(InternalSettings);
        GameController.instance.SoundC.UpdateSoundStatesFromSettings(InternalSettings.SoundIsEnable);
        this.Close();
    }

    /// <summary>
    /// Plays the close sound after hiding the window; called both by Save and on its own.
    /// </summary>
    public void Close()
    {
        this.RootGO.SetActiveRecursively(false);
        SoundC.Play(GameSoundE.M_CloseOrReturnClick);

        isOpenedState = false;
    } 

    public bool isOpened()
    {
        return isOpenedState;
    }

    /// <summary>
    /// Sequence: internet check, confirmation, ResetProgress, light loading shown, then after
    /// DelaySmth with 10.0f the loading is hidden and an info window appears. Dismissing that
    /// window quits the application. Declining the question does nothing.
    /// </summary>
    public void TesterCleanProgressHandler()
    {
        GameController.instance.ActionThroughCheckingInternet(() => {
            GameController.instance.MenuUI.OpenAskWindow(Localiz.G("SettingsClearProgressQuestion"), (bool _result) => {
                if (_result)
                {
                    GameController.instance.DataC.ResetProgress();
                    GameController.instance.MenuUI.VisibleLightLoading(true);
                    StartCoroutine(GameController.instance.DelaySmth(() => {
                        GameController.instance.MenuUI.VisibleLightLoading(false);
                        GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("SettingsClearProgressResult"), string.Empty, () => {
                            Application.Quit();
                        });
                    }, 10.0f));
                }
            }, null);
        }, true);
    }

    public void TesterCleanCacheHandler()
    {
        // Bundles are unloaded first because Caching.ClearCache can fail while cached bundles are
        // in use.
        BundlesController.instance.UnloadAllAssetBundles();
        // Either outcome shows a message and then quits when it is dismissed.
        if(Caching.ClearCache() == true)
        {
            GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("SettingsClearCacheSuccess"), string.Empty, () => {
                Application.Quit();
            });
        }
        else
        {
            GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("SettingsClearCacheError"), string.Empty, () => {
                Application.Quit();
            });
        }
        
    }

    /// <summary>
    /// The text stays for 5 seconds unless another call resets the timer.
    /// </summary>
    public void TesterSetResultLabel(string _text)
    {
        this.TesterResultLabel.text = _text;
        this.TesterResultTimer = 5.0f;
    }

    /// <summary>
    /// The input is 1-based: "3" selects chapter index 2. Text that fails to parse, or a chapter
    /// with no saved snapshot, shows "Chapter wasn't complete". An empty book ID does nothing.
    /// </summary>
    public void TesterMoveChapter()
    {
        var saver = GameController.instance.DataC;
        var book_id = GameController.instance.MenuUI.PreBookUI.LastOpenedBook;
        var chapter_str = TesterChapterNInput.text;
        int chapter_n = 0;
        var parsed = int.TryParse(chapter_str, out chapter_n);
        if (!string.IsNullOrEmpty(book_id))
        {
            BookLoadData book_data = saver.GetBookData(book_id);
            int chapter_index = chapter_n - 1;

            if ( parsed && book_data.IsChapterScreenshotExist(chapter_index))
            {
                book_data.SetChapterSnapshotAsLast(chapter_index);
                // Any active chapter analytics are reported with false before being discarded, so
                // the chapter does not stay open.
                if(saver.Data.ChapterAnalytics != null && saver.Data.ChapterAnalytics.Copy() != null)
                    AnalyticsC.Instance.FinishChapterPassing(saver.Data.ChapterAnalytics.Copy(), false);
                saver.Data.IsActiveChapter = false;
                saver.Data.ChapterAnalytics = null;
                // A finished book is reopened as unfinished so play resumes from the chosen
                // chapter.
                if (book_data.Finished)
                {
                    book_data.Finished = false;
                }
                GameController.instance.BookC.ClearLastBook();
                Close();
                GameController.instance.MenuUI.PreBookUI.Open(book_id, false);
            }
            else
            {
                TesterSetResultLabel("Chapter wasn't complete");
            }

        }
    }

    /// <summary>
    /// Deletes all saved data for the last opened book and reopens its pre-book screen, without
    /// reporting chapter analytics.
    /// </summary>
    public void TesterCleanLastBook()
    {
        var saver = GameController.instance.DataC;
        var book_id = GameController.instance.MenuUI.PreBookUI.LastOpenedBook;

        if (!string.IsNullOrEmpty(book_id))
        {
            saver.RemoveBookData(book_id);
            saver.Data.IsActiveChapter = false;
            saver.Data.ChapterAnalytics = null;
            GameController.instance.BookC.ClearLastBook();
            Close();
            GameController.instance.MenuUI.PreBookUI.Open(book_id, false);
        }
    }

    /// <summary>
    /// Counts the label timer down each frame.
    /// </summary>
    void Update()
    {
        if (TesterResultTimer > 0.0f)
        {
            TesterResultTimer -= Time.deltaTime;
            if (TesterResultTimer <= 0.0f)
            {
                // Runs once, in the frame where the timer crosses zero.
                this.TesterResultLabel.text = string.Empty;
            }
        }
    }

}
