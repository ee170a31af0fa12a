/*
 * Refills keys one at a time while the saved key count is below a cap of 2, or 4 with a VIP
 * subscription. The finish moment of the next key is stored as ticks in the saved keys data and
 * checked against server time through TimersController. Update runs about once a second. It
 * refreshes the timer label, asks the server once the local countdown runs out, and while in
 * no-internet mode retries the failed step. CheckKeysCount starts or stops the timer, and
 * CheckRecoveringTimers grants the keys that are due and hands the leftover seconds back to
 * CheckKeysCount. A rewarded video can pull the finish time 45 minutes earlier up to four times
 * per server-timed day; after that a limit window offers the first keys shop item. Init must run
 * before Update does anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class KeysController : MonoBehaviour
{
    /// <summary>
    /// Set only in Init, so it stays null until that has run.
    /// </summary>
    private static KeysController instance = null;
    public static KeysController Instance
    {
        get
        {
            return instance;
        }
    }
    //
    public const int ReduceWaitingMaxCount = 4;
    //
    public RectTransform ReduceWaitingWindowRoot;
    /// <summary>
    /// Created each time the limit window opens. The buy, purchase-success and close handlers write
    /// to it, so they rely on the window having been opened first.
    /// </summary>
    private Analytics_ReduceTicketsWaitingData ReduceWaitingAnalyticsData;
    //
    public GameController GC;
    public SaveLoadSystem DataC;
    public TimersController TimerC;
    //
    public GameObject TimerBlockGO;
    public GameObject TimerBackgroundGO;
    public GameObject TimerButtonGO;
    public Text TimerLabel;
    public Text ReduceButtonLabel;
	//
    private bool Initialized = false;
    //
    private bool RealKeysDiffRequestIsActive = false;
    //
    private KeyCNeedToE NeedInternetMode = KeyCNeedToE.None;
    private float NeedInternetTimerCheck = 0f;
    //
    private float UpdateLabelTimer = 0f;
    //
    private bool ReduceWaitingPreparationPerfoming = false;

	//
	public void Init()
	{
        instance = this;
        //
		GC = GameController.instance;
        DataC = GC.DataC;
        TimerC = TimersController.Instance;
        //
        Initialized = true;
        //
        ReduceButtonLabel.text = Localiz.G("KeysReducingTimeBtnLabel");
    }

    public int GetOneKeyRecoveringTime()
    {
        // The interval comes from the A/B value in hours; for example, 2 hours gives 7200 seconds.
        return AB_Controller.GetABKeyRecoveringTimeInHours() * 3600;
    }

    /// <summary>
    /// _time_offset is the number of seconds already earned toward the next key. With a 7200 s
    /// interval and an offset of 800, the new timer ends 6400 s after server now.
    /// </summary>
    public void CheckKeysCount(int _count, int _time_offset = 0, bool _important = true)
    {
        if(_count < GetTotalRevoveringKeysCount())
        {
            // A timer that is already running is left untouched, so repeated calls do not push the
            // finish time back.
            if(GetKD().IsRecoveringKeysActive == false)
            {
                ClearNoInternetMode();
                // Shows the updating label until the asynchronous server time comes back.
                UpdateTimerBlockState(EKeysTimerBlockState.Update);

                TimersController.Instance.GetFinalTime(GetOneKeyRecoveringTime() - _time_offset, (_ticks) =>
                {
                    // -1 means the server time could not be fetched; the timer stays inactive and
                    // the call is retried from Update.
                    if (_ticks != -1)
                    {
                        GetKD().IsRecoveringKeysActive = true;
                        //
                        GetKD().RecoveringNextKeyFinishTimer = _ticks;
                        //
                        DataC.Save();
                    }
                    else
                    {
                        SetNoInternetMode(KeyCNeedToE.SetRecoveringTimer);
                    }
                });
            }
        }
        else
        {
            // At or above the cap, any running timer is cancelled and the timer block is hidden.
            if(GetKD().IsRecoveringKeysActive == true)
            {
                GetKD().IsRecoveringKeysActive = false;
                //
                GetKD().RecoveringNextKeyFinishTimer = -1;
                //
                UpdateTimerBlockState(EKeysTimerBlockState.Disabled);
                //
                DataC.Save();
            }
        }
        //
        if (_important)
        {
            GameController.instance.NotificationC.UpdateAllNotifications();
        }
    }

    public bool IsKeysRecovering()
    {
        // Both the flag and a real finish time are needed, because -1 is the cleared value.
        return (GetKD().IsRecoveringKeysActive == true && GetKD().RecoveringNextKeyFinishTimer != -1);
    }

    //
    private void CheckRecoveringTimers()
    {
        if (GetKD().IsRecoveringKeysActive == true && GetKD().RecoveringNextKeyFinishTimer != -1)
        {
            // The cheap local clock is checked first; the server is asked only once the local
            // countdown has reached zero.
            int localNextKeyUpdateTimer = GetLocalKeysTimer();
            if(localNextKeyUpdateTimer <= 0f)
            {
                ClearNoInternetMode();
                UpdateTimerBlockState(EKeysTimerBlockState.Update);

                if (RealKeysDiffRequestIsActive == false)
                {
                    RealKeysDiffRequestIsActive = true;
                    //
                    TimerC.GetRealDiffInSeconds(GetKD().RecoveringNextKeyFinishTimer, (_success, _diff) =>
                    {
                        if (_success)
                        {
                            // A diff of zero or less means the key is due, and the size of a
                            // negative diff shows how many further intervals have passed.
                            if (_diff <= 0f)
                            {
                                // Worked example with an interval of 7200 and a diff of -8000:
                                // addKeysCount is 1 and keysChange is min(cap, 2). With 1 key and
                                // a cap of 2, keysAfterChange is 3, so keysChange is trimmed to 1.
                                // localOffset is 8000 - 7200 = 800.
                                int addKeysCount = -_diff / GetOneKeyRecoveringTime();
                                //
                                int keysChange = Mathf.Min(GetTotalRevoveringKeysCount(), 1 + addKeysCount);
                                //
                                int keysAfterChange = (int)DataC.Keys + keysChange;
                                // Trims the grant so the keys do not go past the cap.
                                if (GetTotalRevoveringKeysCount() < keysAfterChange)
                                {
                                    keysChange -= (keysAfterChange - GetTotalRevoveringKeysCount());
                                    //
                                    if (keysChange < 0)
                                    {
                                        keysChange = 0;
                                    }
                                }
                                //
                                int localOffset = -_diff - (addKeysCount * GetOneKeyRecoveringTime());

                                // The timer is cleared first so that CheckKeysCount sees it as
                                // inactive and can start the next one.
                                GetKD().IsRecoveringKeysActive = false;
                                GetKD().RecoveringNextKeyFinishTimer = -1;
                                //
                                DataC.ChangeCurrencies(0, keysChange, false);
                                //
                                GC.MenuUI.UpdateTopBlockCurrencies();
                                CheckKeysCount((int)DataC.Keys, localOffset);

                                RealKeysDiffRequestIsActive = false;
                            }
                            else
                            {
                                // The server still reports time left, so the saved finish time is
                                // re-anchored to the server's remaining seconds.
                                UpdateTimerBlockState(EKeysTimerBlockState.Update);

                                TimersController.Instance.GetFinalTime(_diff, (_ticks) =>
                                {
                                    if (_ticks != -1)
                                    {
                                        GetKD().RecoveringNextKeyFinishTimer = _ticks;
                                        //
                                        DataC.Save();
                                    }
                                    else
                                    {
                                        SetNoInternetMode(KeyCNeedToE.CheckRecoveringTimer);
                                    }

                                    RealKeysDiffRequestIsActive = false;
                                });
                            }
                        }
                        else
                        {
                            SetNoInternetMode(KeyCNeedToE.CheckRecoveringTimer);

                            RealKeysDiffRequestIsActive = false;
                        }
                    }, false, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns the seconds until the cap is reached: what is left on the current key plus one full
    /// interval for each key still missing after it. Example: 0 keys, cap 4, 1000 s left, interval
    /// 7200 gives 1000 + 7200 × 3 = 22600. Returns -1 when no timer runs.
    /// </summary>
    public int GetAllKeysRecoveringTimer()
    {
        if (GetKD().IsRecoveringKeysActive == true && GetKD().RecoveringNextKeyFinishTimer != -1)
        {
            int OffsetTime = TimerC.GetLocalDiffInSeconds(GetKD().RecoveringNextKeyFinishTimer);
            //
            int finalRecoveringKeysCount = (int)DataC.Keys + 1;
            if (finalRecoveringKeysCount < GetTotalRevoveringKeysCount())
            {
                OffsetTime += GetOneKeyRecoveringTime() * (GetTotalRevoveringKeysCount() - finalRecoveringKeysCount);
            }
            //
            return OffsetTime;
        }

        return -1;
    }

    public int GetLocalKeysTimer()
    {
        // Uses the device clock only and makes no server request, so the label can refresh every
        // second.
        return TimerC.GetLocalDiffInSeconds(GetKD().RecoveringNextKeyFinishTimer, false, true);
    }

    private int GetTotalRevoveringKeysCount()
    {
        int keysCount = 2;
        //
        if (ShopInfo.GetVIPSubscriptionState())
        {
            keysCount = 4;
        }
        //
        return keysCount;
    }

    public void UpdateTimerBlockState(EKeysTimerBlockState _state, int _timer = -1)
    {
        // The Disabled state hides the whole block and returns at once.
        TimerBlockGO.SetActiveRecursively(_state != EKeysTimerBlockState.Disabled);
        
        if(_state == EKeysTimerBlockState.Disabled)
        {
            return;
        }

        // On iPhone, or with the 2-hour A/B duration, the background and button are hidden in
        // every visible state.
        if(GameController.GetPlatform() == RuntimePlatform.IPhonePlayer || AB_Controller.GetABAndroidRecoveringKeysDuration() == AB_AndroidRecoveringKeysDurationValues.D2Hours)
        {
            TimerBackgroundGO.SetActive(false);
            TimerButtonGO.SetActive(false);
        }

        if(_state == EKeysTimerBlockState.NoInternet || _state == EKeysTimerBlockState.Update)
        {
            TimerBackgroundGO.SetActive(false);
            TimerButtonGO.SetActive(false);
            //
            TimerLabel.text = (_state == EKeysTimerBlockState.NoInternet) ? Localiz.G("KeysTimerNoInternet") : Localiz.G("KeysTimerIsUpdating");
        }
        else
        {
            // The Timer state prints the seconds through Localiz.Time.
            TimerLabel.text = Localiz.Time(_timer);
        }
    }

    public void Update()
    {
        if (Initialized == false)
        {
            return;
        }
        
        UpdateLabelTimer -= Time.deltaTime;
        if(UpdateLabelTimer <= 0f)
        {
            //
            if(IsKeysRecovering() == true)
            {
                CheckRecoveringTimers();
                //
                int LocalKeysTimer = GetLocalKeysTimer();
                // Once the local countdown is negative the block is hidden while the server check
                // settles the timer.
                if(LocalKeysTimer >= 0)
                {
                    UpdateTimerBlockState(EKeysTimerBlockState.Timer, LocalKeysTimer);
                }
                else
                {
                    UpdateTimerBlockState(EKeysTimerBlockState.Disabled);
                }
            }
            else
            {
                UpdateTimerBlockState(EKeysTimerBlockState.Disabled);
            }
            //
            if(NeedInternetMode != KeyCNeedToE.None)
            {
                NeedInternetTimerCheck += 1f;
                if(NeedInternetTimerCheck >= 5f)
                {
                    if(NeedInternetMode == KeyCNeedToE.SetRecoveringTimer)
                    {
                        CheckKeysCount((int)DataC.Keys);
                    }
                    else if(NeedInternetMode == KeyCNeedToE.CheckRecoveringTimer)
                    {
                        CheckRecoveringTimers();
                    }
                    
                    //
                    NeedInternetTimerCheck = 0f;
                }
            }
            //
            UpdateLabelTimer = 1f;
        }
    }

    private void SetNoInternetMode(KeyCNeedToE _mode)
    {
        NeedInternetMode = _mode;
        //
        NeedInternetTimerCheck = 0f;
        //
        UpdateTimerBlockState(EKeysTimerBlockState.NoInternet);
    }

    private void ClearNoInternetMode()
    {
        NeedInternetMode = KeyCNeedToE.None;
        //
        NeedInternetTimerCheck = 0f;
    }

    /// <summary>
    /// Order of work: light internet check, then read the saved day-window end. If one is set, the
    /// server decides whether that window is still open, and then _main_act runs. Without internet,
    /// only a message is shown.
    /// </summary>
    public void SkipKeysWaitingForVideoAdHandler()
    {
        if (ReduceWaitingPreparationPerfoming == true)
        {
            return;
        }

        ReduceWaitingPreparationPerfoming = true;

        MenuUIController UIC = GC.MenuUI;
        GC.ExternalC.LightCheckInternetWrapper(() =>
        {
            GC.MenuUI.VisibleLightLoading(true);

            ReduceWaitingPreparationPerfoming = false;

            AdLoadData _bonus_data = GC.DataC.Data.AdData;
            double _end_time = _bonus_data.ReduceKeysWaiting_DayEnd;

            // When _init_new_timer is true, the day count is reset and a new 24-hour window
            // starts. If server time fails, device UTC plus one day is used instead. The analytics
            // try event reports the count before that reset.
            Action<bool> _main_act = (_init_new_timer) =>
            {
                int _day_count = _bonus_data.ReduceKeysWaiting_DayCount;

                AnalyticsC.Instance.SendReduceWaitingTryEvent(_day_count + 1);

                if (_init_new_timer == true)
                {
                    // The local copy is reset at once, so the cap check below does not wait for
                    // the asynchronous callback.
                    _day_count = 0;

                    TimersController.Instance.GetFinalTime(24 * 3600, (_ticks) =>
                    {
                        if (_ticks == -1)
                        {
                            _ticks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerDay;
                        }

                        GC.DataC.Data.AdData.ReduceKeysWaiting_DayCount = 0;
                        GC.DataC.Data.AdData.ReduceKeysWaiting_DayEnd = _ticks;
                    });
                }

                // Below the cap a rewarded video is offered; otherwise the limit window with the
                // purchase offer opens.
                if (_day_count < KeysController.ReduceWaitingMaxCount)
                {
                    if (GC.AdControl.CheckRewardedVideo() == true)
                    {
                        GC.AdControl.ShowRewardedVideo((_success) =>
                        {
                            GC.MenuUI.VisibleLightLoading(false);

                            if (_success == true)
                            {
                                ReduceWaitingTime((_result) =>
                                {
                                    if (_result == ReduceKeysWaitingResultE.Error)
                                    {
                                        UIC.OpenInformationWindow(Localiz.G("CheckInternetError"));
                                    }
                                    else
                                    {
                                        if (_result == ReduceKeysWaitingResultE.GettingTicket)
                                        {
                                            UIC.OpenInformationWindow(Localiz.G("ReduceTicketWaitingResultOneTicket"));
                                        }
                                        else
                                        {
                                            UIC.OpenInformationWindow(Localiz.G("ReduceTicketWaitingResultReducing"));
                                        }
                                        //
                                        GC.DataC.Data.AdData.ReduceKeysWaiting_DayCount += 1;
                                        GC.DataC.Save();
                                        //
                                        GC.NotificationC.UpdateAllNotifications();
                                    }
                                });
                            }
                            else
                            {
                                UIC.OpenInformationWindow(Localiz.G("VideoRewardError"));
                            }
                        });
                    }
                    else
                    {
                        UIC.OpenInformationWindow(Localiz.G("VideoRewardNoVideo"));

                        GC.MenuUI.VisibleLightLoading(false);
                    }
                }
                else
                {
                    int _timer = Mathf.CeilToInt((float)(new DateTime((long)_end_time) - DateTime.Now).TotalHours);
                    OpenReduceWaitingLimitWindow();
                    //
                    GC.MenuUI.VisibleLightLoading(false);
                }
            };

            //
            bool _new_timer = true;
            // An end time of 0 means no window was ever started, so a new one begins.
            if (_end_time > 0d)
            {
                TimersController.Instance.GetRealDiffInSeconds((long)_end_time, (_success, _seconds) =>
                {
                    if (_success == false)
                    {
                        GC.MenuUI.VisibleLightLoading(false);
                        UIC.OpenInformationWindow(Localiz.G("NeedToSyncTimeText"));
                        return;
                    }

                    // Positive seconds mean the current window is still open; otherwise it has
                    // expired and is replaced.
                    if (_seconds > 0)
                    {
                        _new_timer = false;
                    }

                    _main_act.Invoke(_new_timer);
                }, false, false);
            }
            else
            {
                _main_act.Invoke(_new_timer);
            }
        }, () =>
        {
            ReduceWaitingPreparationPerfoming = false;

            UIC.OpenInformationWindow(Localiz.G("VideoRewardNeedInternet"));
        }, true);
    }

    public void OpenReduceWaitingLimitWindow()
    {
        // Fresh analytics data for each opening, filled in by the buy and purchase handlers and
        // sent on close.
        ReduceWaitingAnalyticsData = new Analytics_ReduceTicketsWaitingData();

        ReduceWaitingWindowRoot.gameObject.SetActiveRecursively(true);

        // The offer always uses the first item of the keys shop section, with its store price
        // trimmed by Localiz.Price.
        string id = ShopInfo.GetPurchaserComp().GetItemData(EShopSection.Keys, 0).MarketID;

        string price = Localiz.Price(ShopInfo.GetPurchaserComp().GetPriceByID(id));
        string txt = string.Format(Localiz.G("ReduceWaitingLimitText"), KeysController.ReduceWaitingMaxCount, price);
        HelpUI.ChildTxt(ReduceWaitingWindowRoot, "Text").text = txt;

        HelpUI.ChildTxt(ReduceWaitingWindowRoot.Find("HandlerButton"), "Text").text = Localiz.G("ReduceWaitingLimitButton");
    }

    public void BuyTicketsFromReduceWaitingWindow()
    {
        ReduceWaitingAnalyticsData.PlayerTriedToBuy = true;

        ShopInfo.ActivatePurchaseHandler(EShopSection.Keys, 0, PurchaseSourceEnum.ReduceTicketsWaitingWindow);
    }

    public void SetReduceWaitingSuccessPurchaseState()
    {
        ReduceWaitingAnalyticsData.PlayerSuccessPurchase = true;
    }

    public void CloseReduceWaitingLimitWindow()
    {
        AnalyticsC.Instance.SendReduceWaitingWindowCloseEvent(ReduceWaitingAnalyticsData);
        //
        ReduceWaitingWindowRoot.gameObject.SetActiveRecursively(false);
    }

    //
    private void ReduceWaitingTime(Action<ReduceKeysWaitingResultE> _handler)
    {
        // получим разницу в секундах через сервер
        TimerC.GetRealDiffInSeconds(GetKD().RecoveringNextKeyFinishTimer, (_success, _seconds) =>
        {
            if (_success == true)
            {
                // The saved finish time moves 45 minutes earlier. Example: 90 minutes left becomes
                // 45 (OneKeyReduced). 30 minutes left is 1800 < 2700 seconds, so the key is now
                // due (GettingTicket) and CheckRecoveringTimers grants it once the local clock
                // agrees.
                long timer = GetKD().RecoveringNextKeyFinishTimer;
                timer -= TimeSpan.TicksPerMinute * 45;
                GC.DataC.Data.KeysData.RecoveringNextKeyFinishTimer = timer;
                //
                CheckRecoveringTimers();
                _handler.Invoke(_seconds < 45 * 60 ? ReduceKeysWaitingResultE.GettingTicket : ReduceKeysWaitingResultE.OneKeyReduced);
            }
            else
            {
                _handler.Invoke(ReduceKeysWaitingResultE.Error);
            }
        }, false, true);
    }

    //
    //
    //

    private RecoveringKeysData GetKD()
    {
        return DataC.Data.KeysData;
    }

    //
    //
    //

}
