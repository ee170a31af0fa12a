/*
 * Sends the game's analytics events to DevToDev. Each Send/Start/Finish method builds a
 * SerializableCustomEventParams from its arguments; segments go to the active user's data.
 * It also keeps two pieces of state the callers read: MCS_WaitForPlayerEnterChapter (the player
 * pressed "continue" on the chapter end window and the next chapter has not been entered yet) and
 * the premium choice registered while the choice is shown, which is sent once the player picks.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsC : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so each new AnalyticsC that wakes replaces the previous instance.
    /// </summary>
    public static AnalyticsC Instance { get; private set; }

    /// <summary>
    /// Set to true by SendMCSPlayerContinuedBook and back to false by SendMCSPlayerEnterChapter.
    /// Nothing else in this class changes it.
    /// </summary>
    public bool MCS_WaitForPlayerEnterChapter;

    /// <summary>
    /// Non-null from RegisterPremiumChoiceAnalyze until FinishPremiumChoice sends it. A second
    /// registration before the finish replaces the pending params, and they are never sent.
    /// </summary>
    private SerializableCustomEventParams PremiumChoiceParams;

    /// <summary>
    /// Reserved codes passed to DevToDev.Analytics.Tutorial: -1 marks the start, -2 the finish and
    /// 0 a skip. A _step of -1, -2 or 0 given to SendTutorialStep would therefore be read as one of
    /// these.
    /// </summary>
    private const int TutorialStart = -1;
    private const int TutorialFinish = -2;
    private const int TutorialSkipped = 0;

    // A/B segments are set while the save is created, before Init.
    void Awake()
    {
        // Only the instance is set here. Segments are sent later, in Init.
        Instance = this;
    }

    public void Init()
    {
        // The A/B segments are written first, then UpdateAnalyticsSegmentation writes the
        // save-based segments and the cheater flag.
        AB_Controller.UpdateAnalyticsSegments();
        UpdateAnalyticsSegmentation();
    }

    private void Send(string _event_name, SerializableCustomEventParams _params)
    {
        // Every event that carries parameters goes through here. Events without parameters call
        // DevToDev.Analytics.CustomEvent directly.
        DevToDev.Analytics.CustomEvent(_event_name, _params.GetOriginObject());
    }

    private SaveLoadData GetData()
    {
        // Reads the live save on every call, so segments and tutorial state always reflect the
        // data at the moment of the call.
        return GameController.instance.DataC.Data;
    }

    #region Segmentation

    public void SetUserSegmentation(string _key, string _segment)
    {
        // Sends a one-entry dictionary, so only this key of the user data is touched.
        DevToDev.Analytics.ActiveUser.SetUserData(new Dictionary<string, object> { { _key, _segment } });
    }

    public void SetFirstBookSegmentation(string _book_id)
    {
        SetUserSegmentation("FirstBook", _book_id);
    }

    public void UpdateAnalyticsSegmentation()
    {
        UserStats _stats = GetData().Stats;

        Dictionary<string, object> _data = new Dictionary<string, object>();
        // Until the player has chosen a gender, an empty string is sent. A null first story is
        // likewise replaced by an empty string, so no value sent is null.
        _data.Add("Gender", _stats.PlayerHasChosenGender ? _stats.PlayerGender : string.Empty);
        _data.Add("FirstBook", _stats.PlayerFirstStory ?? string.Empty);
        _data.Add("TotalChaptersCount", _stats.TotalChaptersCount);
        _data.Add("VIP", GetData().VIPSubscriptionState);
        DevToDev.Analytics.ActiveUser.SetUserData(_data);

        // The cheater flag is re-sent on each segmentation update, taken from
        // GameController.IsCheater at that moment.
        DevToDev.Analytics.ActiveUser.Cheater = GameController.instance.IsCheater();
    }

    #endregion

    #region Start prompts

    public void SendPrimaryAskRateEvent(bool _result, int _chapter_count)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        // Booleans are sent as the strings "True" or "False" from bool.ToString, not as numbers.
        // The other events here follow the same pattern.
        _params.AddParam("result", _result.ToString());
        _params.AddParam("chapter_count", _chapter_count);
        Send("primary_ask_rate", _params);
    }

    public void SendMeasureNotificationsEvent(bool _enabled, bool _allowed, string _ab_location)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("enabled", _enabled.ToString());
        _params.AddParam("allowed", _allowed.ToString());
        _params.AddParam("ab_location", _ab_location);
        Send("measure_notifications", _params);
    }

    public void AskGenderEvent()
    {
        DevToDev.Analytics.CustomEvent("ask_gender");
    }

    #endregion

    #region Tutorial

    public void BeginTutorial()
    {
        // Sends only the start code; it does not touch IsTutorialActive.
        DevToDev.Analytics.Tutorial(TutorialStart);
    }

    // The player opened another book during the tutorial: it counts as skipped and ends.
    public void BreakTutorial()
    {
        DevToDev.Analytics.Tutorial(TutorialSkipped);
        // Clearing the tutorial book id means a later finished chapter no longer matches it, so
        // TutorialFinish is not sent after a skip.
        GetData().IsTutorialActive = string.Empty;
    }

    public void SendTutorialStep(int _step)
    {
        DevToDev.Analytics.Tutorial(_step);
    }

    #endregion

    #region Chapters

    public void StartChapterPassing(ChapterAnalyticsData _data)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _data.UniqueID);
        _params.AddParam("chapter", _data.Identifier);
        Send("chapter_start", _params);
    }

    /// <summary>
    /// _finished is false when the chapter was left unfinished. A finished chapter of the tutorial
    /// book finishes the tutorial.
    /// </summary>
    public void FinishChapterPassing(ChapterAnalyticsData _data, bool _finished = true)
    {
        // ChapterAnalyticsData.Copy gives null for data without currencies.
        if (_data == null)
        {
            // Nothing is sent for null data, not even chapter_finish or chapter_abandon.
            return;
        }

        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _data.UniqueID);
        _params.AddParam("chapter", _data.Identifier);
        foreach (KeyValuePair<string, int> _res in _data.GetSpentResources())
        {
            // Each resource becomes its own parameter. For example, 5 premium spent becomes
            // spent_premium = 5.
            _params.AddParam("spent_" + _res.Key, _res.Value);
        }
        foreach (KeyValuePair<string, int> _res in _data.GetEarnedResources())
        {
            _params.AddParam("earned_" + _res.Key, _res.Value);
        }
        // Finished and abandoned chapters carry the same parameters; only the event name differs.
        Send(_finished ? "chapter_finish" : "chapter_abandon", _params);

        // IsTutorialActive holds the tutorial book's id. Only a finished chapter of that book
        // sends TutorialFinish, and clearing the id afterwards makes sure it is sent once.
        if (_finished && GetData().IsTutorialActive == _data.UniqueID)
        {
            DevToDev.Analytics.Tutorial(TutorialFinish);
            GetData().IsTutorialActive = string.Empty;
        }
    }

    public void TesterFinishedChapter(string _book_id, int _chapter_n, int _duration_s, int _total_chapters)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _book_id);
        _params.AddParam("chapter_n", _chapter_n);
        _params.AddParam("duration_s", _duration_s);
        _params.AddParam("total_chapters", _total_chapters);
        Send("tester_finished_chapter", _params);
    }

    public void SendMCSPlayerContinuedBook(string _book_id, int _chapter_n)
    {
        // Raised before the event is sent, and stays raised until SendMCSPlayerEnterChapter runs.
        MCS_WaitForPlayerEnterChapter = true;
        Send("mcs_player_continued_book", BookChapterParams(_book_id, _chapter_n));
    }

    public void SendMCSPlayerEnterChapter(string _book_id, int _chapter_n)
    {
        // Cleared whether or not the flag was raised. An enter-chapter event can thus be sent
        // without a preceding continue.
        MCS_WaitForPlayerEnterChapter = false;
        Send("mcs_player_enter_chapter", BookChapterParams(_book_id, _chapter_n));
    }

    /// <summary>
    /// Shared base parameters for the MCS events and the book offer events, which add their own
    /// fields on top.
    /// </summary>
    private SerializableCustomEventParams BookChapterParams(string _book_id, int _chapter_n)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _book_id);
        _params.AddParam("chapter_n", _chapter_n);
        return _params;
    }

    public void SendLeftBookEvent(EPlayerLeftBookType _type, UserStats _stats, string _new_book_id)
    {
        // Every field is taken from the stats' last opened story and phrase, so the stats must
        // still describe the book being left when this is called.
        PlayerLeftBookInfo _info = new PlayerLeftBookInfo();
        _info.StoryID = _stats.LastOpenedStoryID;
        _info.CurrentChapterN = _stats.LastOpenedChapterN;
        _info.LastPhraseTechID = _stats.LastPhraseTechId;
        _info.NewBook = _new_book_id;

        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("type", _type.ToString());
        _params.AddParam("story_id", _info.StoryID);
        _params.AddParam("chapter_n", _info.CurrentChapterN);
        _params.AddParam("last_phrase", _info.LastPhraseTechID);
        _params.AddParam("new_book", _info.NewBook);
        Send("left_book", _params);
    }

    public void SendBookLoadSolverEvent(LoadBookException _exception)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _exception.BookID);
        _params.AddParam("chapter_n", _exception.ChapterN);
        _params.AddParam("object", _exception.ObjectName);
        // The exception's type is sent by its enum name.
        _params.AddParam("type", _exception.Type.ToString());
        _params.AddParam("message", _exception.Message);
        Send("book_load_solver", _params);
    }

    public void SendNegativeVariableEvent(string _book_id, string _chapter_version, string _variable, int _negative_value, string _object_tech_id)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("book_id", _book_id);
        _params.AddParam("chapter_version", _chapter_version);
        _params.AddParam("variable", _variable);
        _params.AddParam("value", _negative_value);
        _params.AddParam("object", _object_tech_id);
        Send("negative_variable", _params);
    }

    #endregion

    #region Premium choice

    public void RegisterPremiumChoiceAnalyze(string _book_id, string _bin_version, string _root_tech_id, Dictionary<string, int> _currencies_snapshot)
    {
        PremiumChoiceParams = new SerializableCustomEventParams();
        PremiumChoiceParams.AddParam("book_id", _book_id);
        // The bin version is not sent raw; it first passes through
        // Localiz.OptimizeBinVersionToAnalytics.
        PremiumChoiceParams.AddParam("bin_version", Localiz.OptimizeBinVersionToAnalytics(_bin_version));
        PremiumChoiceParams.AddParam("choice", _root_tech_id);
        // The currencies are captured at registration time, not when the player picks. For
        // example, {"keys": 3} becomes cur_keys = 3.
        foreach (KeyValuePair<string, int> _cur in _currencies_snapshot)
        {
            PremiumChoiceParams.AddParam("cur_" + _cur.Key, _cur.Value);
        }
    }

    public bool IsWaitingForFinishPremiumChoice()
    {
        // True only between a registration and its FinishPremiumChoice.
        return PremiumChoiceParams != null;
    }

    /// <summary>
    /// _result: 0 = regular choice, 1 = paid with diamonds, 2 = taken after a purchase.
    /// </summary>
    public void FinishPremiumChoice(int _result)
    {
        // Relies on an earlier RegisterPremiumChoiceAnalyze, since the result is added to the
        // registered params.
        PremiumChoiceParams.AddParam("result", _result);
        Send("premium_choice", PremiumChoiceParams);
        // Dropping the params ends the wait, so IsWaitingForFinishPremiumChoice returns false and
        // the same choice is not sent twice.
        PremiumChoiceParams = null;
    }

    #endregion

    #region Book offers

    public void SendBookOfferActivatedEvent(string _book_id, int _chapter_n, string _object_tech_id, string _offer_id, string _system_name)
    {
        // book_id and chapter_n come from BookChapterParams. The offer fields are then appended to
        // them.
        SerializableCustomEventParams _params = BookChapterParams(_book_id, _chapter_n);
        _params.AddParam("object", _object_tech_id);
        _params.AddParam("offer_id", _offer_id);
        _params.AddParam("system", _system_name);
        Send("book_offer_activated", _params);
    }

    public void SendBookOfferBoughtEvent(string _book_id, int _chapter_n, string _offer_id, string _system_name, int _active_time_s)
    {
        SerializableCustomEventParams _params = BookChapterParams(_book_id, _chapter_n);
        _params.AddParam("offer_id", _offer_id);
        _params.AddParam("system", _system_name);
        // The time the offer was active is sent in whole seconds, as the caller passes it.
        _params.AddParam("active_time_s", _active_time_s);
        Send("book_offer_bought", _params);
    }

    #endregion

    #region Ads and keys

    public void SendCheckAdvertismentEvent()
    {
        // Sent without parameters, like no_advertisment below.
        DevToDev.Analytics.CustomEvent("check_advertisment");
    }

    public void SendNoAdvertismentEvent()
    {
        DevToDev.Analytics.CustomEvent("no_advertisment");
    }

    public void SendReduceWaitingTryEvent(int _try_n)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("try_n", _try_n);
        Send("reduce_waiting_try", _params);
    }

    public void SendReduceWaitingWindowCloseEvent(Analytics_ReduceTicketsWaitingData _data)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        // Both flags are sent as "True"/"False" strings once the window closes.
        _params.AddParam("tried_to_buy", _data.PlayerTriedToBuy.ToString());
        _params.AddParam("success_purchase", _data.PlayerSuccessPurchase.ToString());
        Send("reduce_waiting_window_close", _params);
    }

    #endregion

    #region Purchases

    public void SendIAPData(RevenueData _data)
    {
        // The price is cast to float for DevToDev, so very precise decimal prices may lose digits.
        DevToDev.Analytics.RealPayment(_data.TransactionID, (float)_data.Price, _data.ProductID, _data.Currency);
    }

    public void SendIAPInfoEvent(string _type, int _game_id, bool _unity_valid, bool _tr_id_digit_valid, string _transaction_id)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("type", _type);
        _params.AddParam("game_id", _game_id);
        // Both validity flags are strings from bool.ToString; the transaction id is sent unchanged
        // next to them.
        _params.AddParam("unity_valid", _unity_valid.ToString());
        _params.AddParam("tr_id_digit_valid", _tr_id_digit_valid.ToString());
        _params.AddParam("transaction_id", _transaction_id);
        Send("iap_info", _params);
    }

    public void SendIAPValidationInfoEvent(string _type, int _game_id, bool _unity_valid, string _dtd_status, bool _tr_id_digit_valid, string _transaction_id, int _validation_result, string _validation_error)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("type", _type);
        _params.AddParam("game_id", _game_id);
        _params.AddParam("unity_valid", _unity_valid.ToString());
        _params.AddParam("dtd_status", _dtd_status);
        _params.AddParam("tr_id_digit_valid", _tr_id_digit_valid.ToString());
        _params.AddParam("transaction_id", _transaction_id);
        // Holds the integer validation result as given, next to the error text. No check on either
        // happens here.
        _params.AddParam("validation_result", _validation_result);
        _params.AddParam("validation_error", _validation_error);
        Send("iap_validation_info", _params);
    }

    public void SendFakeIAPEvent(string _error)
    {
        SerializableCustomEventParams _params = new SerializableCustomEventParams();
        _params.AddParam("error", _error);
        Send("fake_iap", _params);
    }

    // The VIP subscription purchase on iOS.
    public void SendAppsFlyerVIPSubscriptionInfo()
    {
        // Sent without parameters, like the other events that call CustomEvent directly.
        DevToDev.Analytics.CustomEvent("vip_subscription");
    }

    #endregion
}
