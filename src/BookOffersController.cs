/*
 * Decides which server-defined offer a reader sees in a book, keeps the reader's offer history and
 * expires offers on a timer. Init takes the cached BOfferSLData and must run first.
 * InitializeBookOffersData then fixes the book's AB system choice and fills offer defaults.
 * CheckChoiceCondition filters that system's offers, evaluates reward formulas against current
 * flow variables and hands the winner to ActivateOffer. DeactivateOffer moves a record into the
 * bought or expired list, and list changes are persisted through UpdateSLData while Update checks
 * expiry about once per second.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



public class BookOffersController : MonoBehaviour
{
    // ### CONTROLLERS ##

    private GameController GC;
    /// <summary>
    /// Cached in Init from GC; DeactivateOffer calls it, so Init must run before any deactivation.
    /// </summary>
    private BookController BookC;
    private AJFlowPlayer FlowPlayer;

    // ### DATA ###

    private string ActiveBookID;
    /// <summary>
    /// Null with ActiveBookID empty when the book has no usable offer data;
    /// IsActiveOffersSystemForThisBookExist tests only this field.
    /// </summary>
    private BOffersBookData ActiveBookOffersData;

    // ### SL DATA ###

    private BOfferSLData SLData;


    // ### TIMERS ###

    private BOfferGameData ActiveTimersOffer;
    /// <summary>
    /// Seconds until the next expiry check; it starts at 0, so the first Update with active offers
    /// checks at once.
    /// </summary>
    private float CheckOffersExpiredTimer;
    /// <summary>
    /// Receives whole seconds left for ActiveTimersOffer; UnregisterBookUI clears only this, not
    /// the offer.
    /// </summary>
    private Action<int> ActiveTimerHandler;


    // ### MISC ###

    private bool Initialized;


    
    /// <summary>
    /// Инициализация контроллера
    /// </summary>
    /// <param name="_sl_data">Информация об оферах из кеша</param>
    public void Init(BOfferSLData _sl_data)
    {
        // ## Controllers ##

        GC = GameController.instance;
        // SLData's ActiveOffers list is iterated immediately below, so the cached data must
        // already have its lists created.
        BookC = GC.BookC;
        FlowPlayer = BookC.FlowPlayer;

        // ## Data ###

        SLData = _sl_data;

        // ## Check ###

        CheckIfOffersExpired();
        // Set only after the start-up expiry pass, so Update and GetNearestActiveOfferEnd stay
        // idle until it is finished.
        Initialized = true;
    }

    /// <summary>
    /// Expired offers are collected first and deactivated afterwards because DeactivateOffer
    /// removes from ActiveOffers, and changing a List during foreach throws
    /// InvalidOperationException.
    /// </summary>
    private void CheckIfOffersExpired()
    {
        List<BOfferGameData> _offers_to_disable = new List<BOfferGameData>();

        foreach(BOfferGameData _data in SLData.ActiveOffers)
        {
            if (_data.FinishDT < DateTime.Now.Ticks)
            {
                _offers_to_disable.Add(_data);
            }
        }

        foreach(BOfferGameData _data in _offers_to_disable)
        {
            Debug.Log("BOC: Offer is expired: " + _data);
            // Deactivating with false files the record under ExpiredOffers.
            DeactivateOffer(_data.BookID, _data.OfferID, false);
        }
    }

    /// <summary>
    /// Called per book; null clears the active book so the condition checks return early.
    /// </summary>
    public void InitializeBookOffersData(BOffersBookData _bdata)
    {
        if(_bdata == null)
        {
            ActiveBookOffersData = null;
            ActiveBookID = string.Empty;
            return;
        }

        // CHOOSE AND SAVE AB VARIANT ##

        if (SLData.AB_Data == null)
            SLData.AB_Data = new Dictionary<string, string>();

        // The AB variant is drawn once per book and then reused from the cache, so a reader keeps
        // the same system across sessions.
        if(!SLData.AB_Data.ContainsKey(_bdata.BookID))
        {
            Debug.Log(string.Format("BOC: no ab data about {0}, let's set it", _bdata.BookID));
            string _ab = string.Empty;

            if (_bdata.ActiveAB.Count > 1)
            {
                // The upper bound is exclusive for ints, so with 3 variants the index is 0, 1 or
                // 2.
                int _ab_index = UnityEngine.Random.RandomRange(0, _bdata.ActiveAB.Count);
                _ab = _bdata.ActiveAB[_ab_index];
                Debug.Log(string.Format("BOC: there are several ab variants, we chose {0}", _ab));
            }
            else if(_bdata.ActiveAB.Count > 0)
            {
                _ab = _bdata.ActiveAB[0];
                Debug.Log(string.Format("BOC: there is only one ab variant, it is {0}", _ab));
            }
            else
            {
                // Nothing is stored for the book here, so a later call draws again.
                Debug.LogError("Server offers data error! No systems in AB field!");
                ActiveBookOffersData = null;
                ActiveBookID = string.Empty;
                return;
            }

            SLData.AB_Data.Add(_bdata.BookID, _ab);
            // Saved at once so the draw survives a restart before any offer activates.
            UpdateSLData();

            int _actual_chapter_n = GC.BookC.GetActualChapterN(_bdata.BookID);
            // Segmentation is sent only for readers whose actual chapter is below 4.
            if (_actual_chapter_n < 4)
            {
                AnalyticsC.Instance.SetUserSegmentation(string.Format("BOfferS_{0}", _bdata.BookID), _ab);
            }
            else
            {
                Debug.Log("User has already read important part of the book. So don't use segmentation.");
            }
        }
        else
        {
            Debug.Log(
                string.Format("BOC: ab data about {0} exist, it is {1}", 
                _bdata.BookID, 
                SLData.AB_Data[_bdata.BookID]
                )
            );
        }



        // CHECK OR SET DEFAULT VALUES FOR SERVER FILE ##

        foreach(BOffersSystem _system in _bdata.Systems)
        {
            // Defaults are written into the server objects themselves, so everything that reads
            // these offers later sees them: delay 4 when 0, view file "offers_view" when empty.
            foreach(BOffer _official_offer in _system.Offers)
            {
                if (_official_offer.DelayAfterChoiceAppears == 0)
                    _official_offer.DelayAfterChoiceAppears = 4;

                if(String.IsNullOrEmpty(_official_offer.ViewFilename))
                    _official_offer.ViewFilename = "offers_view";
            }
        }


        // Assigned only after the checks above; every failing path leaves the active book cleared.
        ActiveBookID = _bdata.BookID;
        ActiveBookOffersData = _bdata;
    }

    /// <summary>
    /// Получение информации об активном оффере для текущей книги.
    /// Возвращает NULL, если не найдено данных или ошибки сервера данных об оффере
    /// </summary>
    /// <param name="_offer_id">ID активного оффера</param>
    /// <returns></returns>
    public BOffer GetOfferDataForActiveBook(string _offer_id)
    {      
        BOffer _offer_data = null;

        // Looks up the offer in the active book's chosen system.
        BOffersSystem _active_system = GetActiveSystemForThisBook();
                

        if (_active_system != null)
        {
            _offer_data = _active_system.Offers.Find(_offer => _offer.ID == _offer_id);
        }

        if (_active_system == null || _offer_data == null)
        {
            // Side effect: a stale active offer for the active book is moved to ExpiredOffers, and
            // null is returned.
            DeactivateOffer(ActiveBookID, _offer_id, false);

            Debug.LogError("offer or system was deleted from server, deactivating active offer");
            return null;
        }

        return _offer_data;
    }

    #region SL

    /// <summary>
    /// Обновление информации в кэше, при необходимости
    /// </summary>
    private void UpdateSLData()
    {
        // Writes the shared SLData object into the game data and saves the whole save file.
        GC.DataC.Data.OffersData = SLData;
        GC.DataC.Save();
    }

    /// <summary>
    /// Очистка информации об активном оффере для указанной книги, при необходимости
    /// </summary>
    /// <param name="_book_id"></param>
    public void RemoveBookData(string _book_id)
    {
        Debug.Log("RemoveBookData " + _book_id);

        // A live offer is deactivated first so it lands in ExpiredOffers, and the next line then
        // drops it together with the book's other history.
        BOfferGameData _last_active_offer = GetActiveOfferForThisBook(_book_id);

        if(_last_active_offer != null)
        {
            DeactivateOffer(_book_id,_last_active_offer.OfferID, false);
        }

        SLData.ExpiredOffers.RemoveAll(_offer => _offer.BookID == _book_id);
        SLData.BoughtOffers.RemoveAll(_offer => _offer.BookID == _book_id);

        UpdateSLData();
    }

    #endregion

    #region DATA  

    private bool HasUserGotZeroOfferSystemForThisBook()
    {
        // Uses the indexer, so the book must already have an AB entry; InitializeBookOffersData
        // only makes the book active after adding one.
        string _system_name = SLData.AB_Data[ActiveBookID];
        return (_system_name == "0");
    }

    private BOffersSystem GetActiveSystemForThisBook()
    {
        BOffersSystem _ab_system = null;

        if (ActiveBookOffersData != null)
        {
            string _system_name = SLData.AB_Data[ActiveBookID];

            // System "0" yields null without logging an error, since it means no offers on
            // purpose.
            if (_system_name != "0")
            {
                // Returns the first system whose Name matches the cached choice; a server file
                // without it gives null.
                _ab_system = ActiveBookOffersData.Systems.Find(_fsystem => _fsystem.Name == _system_name);

                if (_ab_system == null)
                {
                    Debug.LogError("Server offers data error! System not found!");
                }
            }
        }

        return _ab_system;
    }

    private bool IsActiveOffersSystemForThisBookExist()
    {
        return (ActiveBookOffersData != null);
    }

    #endregion

    #region CACHE

    private bool IsThisOfferBought(string _book_id, string _offer_id)
    {
        // Linear search on the book and offer ID pair; ExpiredOffers is searched the same way
        // below.
        BOfferGameData _out_data = SLData.BoughtOffers.Find(
            _offer => (_offer.BookID == _book_id && _offer.OfferID == _offer_id)
        );

        return (_out_data != null);
    }

    private bool IsThisOfferExpired(string _book_id, string _offer_id)
    {
        BOfferGameData _out_data = SLData.ExpiredOffers.Find(
            _offer => (_offer.BookID == _book_id && _offer.OfferID == _offer_id)
        );

        return (_out_data != null);
    }


    public bool HasAnyActiveOffer()
    {
        return (SLData.ActiveOffers.Count > 0);
    }

    public int GetNearestActiveOfferEnd()
    {
        // -1 means not initialized or no active offers.
        if (!Initialized)
            return -1;

        long _best_time = -1;

        foreach (BOfferGameData _data in SLData.ActiveOffers)
        {
            // Can be negative for an offer past its end that Update has not yet moved out.
            long _time_left = _data.FinishDT - DateTime.Now.Ticks;
            if (_best_time == -1 || _time_left < _best_time)
                _best_time = _time_left;
        }

        if (_best_time == -1)
            return -1;

        // Ticks to seconds, floored: 90.7 seconds left gives 90.
        return Mathf.FloorToInt((float)new TimeSpan(_best_time).TotalSeconds);
    }

    public List<string> GetBooksListWithActiveOffers()
    {
        List<string> _book_list = new List<string>();

        // One entry per active record; ActivateOffer keeps at most one record per book.
        foreach(BOfferGameData _data in SLData.ActiveOffers)
        {
            _book_list.Add(_data.BookID);
        }

        return _book_list;
    }

    public BOfferGameData GetActiveOfferForThisBook(string _book_id)
    {
        // First active record for the book, or null.
        BOfferGameData _out_data = SLData.ActiveOffers.Find(
            _offer => _offer.BookID == _book_id
        );

        return _out_data;
    }

    #endregion

    #region OFFERS

    /// <summary>
    /// Получить запись об оффере
    /// </summary>
    /// <param name="_book_id"></param>
    /// <param name="_offer_id"></param>
    /// <returns></returns>
    private BOffer GetOfferData(string _book_id, string _offer_id)
    {
        // Same lookup as GetOfferDataForActiveBook: the system comes from ActiveBookID, and
        // _book_id is used only for deactivation.
        BOffer _offer_data = null;

        BOffersSystem _active_system = GetActiveSystemForThisBook();

        if (_active_system != null)
        {
            _offer_data = _active_system.Offers.Find(_offer => _offer.ID == _offer_id);
        }

        if (_active_system == null || _offer_data == null)
        {
            DeactivateOffer(_book_id, _offer_id, false);
            Debug.LogError("offer or system was deleted from server, deactivating active offer");
            return null;
        }

        return _offer_data;
    }


    // -----------------------
    //    У С Л О В И Я *
    // -----------------------

    /// <summary>
    /// Проверяет, подходит ли оффер под все условия для активации, активирует, в случае успеха
    /// </summary>
    /// <param name="_book_id"></param>
    /// <param name="_chapter_n"></param>
    /// <param name="_unvailable_vars"></param>
    public void CheckChoiceCondition(string _book_id, int _chapter_n, List<string> _unvailable_vars)
    {
        Debug.Log("CheckChoiceCondition " + _book_id);

        // Stops when the active book has no data or its AB choice is system "0".
        if (!IsActiveOffersSystemForThisBookExist())
        {
            return;
        }

        if (HasUserGotZeroOfferSystemForThisBook())
        {
            Debug.Log("user has zero system in ab for this book");
            return;
        }
        
        BOfferGameData _active_offers_data = GetActiveOfferForThisBook(_book_id);
        BOffersSystem _ab_system = GetActiveSystemForThisBook();

        if (_ab_system == null)
        {
            Debug.LogError("offers system was deleted from server");
            return;
        }
        
        // Offer must be unique, but some offers have priority and can change current offer

        int _priority_check_n = -1;
        // An existing active offer's priority becomes the bar a new offer must reach; if its
        // server entry is gone, GetOfferData deactivates it and the bar stays -1.
        if (_active_offers_data != null)
        {
            _priority_check_n = GetOfferData(_book_id, _active_offers_data.OfferID)?.Priority ?? -1;
            Debug.Log("_active offer exist, priority = " + _priority_check_n);
        }

        BOffer _valid_offer_data = null;
        
        // The last offer that passes all checks wins, and each pass raises the bar. With the
        // active offer at priority 2 and candidates A(1), B(3), C(3) in that order, A fails, B
        // sets the bar to 3, and C still passes at 3 and is chosen.
        foreach(BOffer _offer_data in _ab_system.Offers)
        {
            Debug.Log("pass " + _offer_data.ID);

            // The currently shown offer is never re-offered, and bought or expired ones are never
            // shown again.
            if (_active_offers_data != null && _active_offers_data.OfferID == _offer_data.ID)
                continue;

            if (IsThisOfferBought(_book_id, _offer_data.ID) || IsThisOfferExpired(_book_id, _offer_data.ID))
                continue;

            Debug.Log("offer passed first check");
            BOfferCondition _c = _offer_data.Condition;

            // Both chapter bounds are inclusive.
            if (_chapter_n < _c.StartChapterN || _chapter_n > _c.EndChapterN)
                continue;

            Debug.Log("offer passed chapters check");
            List<string> _conditions_vars = _c.Vars;
            bool _var_has_to_be_found = (_c.VarsOperator == "or"); 
            // For "or" one listed variable in _unvailable_vars is enough; any other operator needs
            // all of them. An empty list fails with "or" and passes otherwise.
            bool _var_has_been_found = _var_has_to_be_found ? false : true;


            foreach (string _v in _conditions_vars)
            {
                bool _var_is_in_unvailable_vars = _unvailable_vars.Contains(_v);

                if (_var_has_to_be_found)
                {
                    if (_var_is_in_unvailable_vars)
                    {
                        _var_has_been_found = true;
                        break;
                    } 
                }
                else
                {
                    if(!_var_is_in_unvailable_vars)
                    {
                        _var_has_been_found = false;
                        break;
                    }
                }
            }

            if (!_var_has_been_found)
                continue;

            Debug.Log("offer passed vars check");

            bool _bought_condition_result = true;

            // At least one listed offer must be bought, and an empty list sets no requirement; the
            // next loop then needs none of IfOffersNotBought to be bought.
            if (_c.IfOffersBought.Count > 0) // one or more
            {
                bool _one_or_more_offers_bought = false;

                foreach (string _offer_id in _c.IfOffersBought)
                {
                    if (IsThisOfferBought(_book_id, _offer_id))
                    {
                        _one_or_more_offers_bought = true;
                        break;
                    }
                }

                if (!_one_or_more_offers_bought)
                {
                    _bought_condition_result = false;
                }
            }

            foreach (string _offer_id in _c.IfOffersNotBought)
            {
                if (IsThisOfferBought(_book_id, _offer_id))
                {
                    _bought_condition_result = false;
                    break;
                }
            }

            if (!_bought_condition_result)
                continue;

            Debug.Log("offer passed bought check");
            bool _showed_condition_result = true;

            foreach (string _offer_id in _c.IfOffersNotShowed)
            {
                // An offer counts as shown if it expired, was bought or is the current active one.
                if (IsThisOfferExpired(_book_id, _offer_id) || IsThisOfferBought(_book_id, _offer_id) || (_active_offers_data != null && _active_offers_data.OfferID == _offer_id))
                {
                    _showed_condition_result = false;
                    break;
                }
            }

            if (!_showed_condition_result)
                continue;

            Debug.Log("offer passed showed check");

            bool _priority_check = true;

            // Equal priority passes, so a later offer of the same priority replaces an earlier
            // pick.
            if (_offer_data.Priority < _priority_check_n)
            {
                _priority_check = false;
            }
            else
            {
                _priority_check_n = _offer_data.Priority;
            }

            if (!_priority_check)
                continue;

            Debug.Log("offer passed prioriry check, _priority_check_n = " + _priority_check_n);
            _valid_offer_data = _offer_data;
        }

        // No candidate means nothing changes and no save happens.
        if (_valid_offer_data == null)
            return;

        // CALCULATE RESULTS ########

        BOfferResult _calc_results = _valid_offer_data.Result;
       
        // Written into the chosen offer's own Result object, which ActivateOffer then stores in
        // the saved record.
        _calc_results.CalculatedValues = new List<int>();

        List<string> _lower_currencies_list = new List<string>(BookC.BC.Meta.CurrenciesInOrderOfUI);
        Dictionary<string, int> _lower_currencies_dict = new Dictionary<string, int>();

        foreach(string _cur in _lower_currencies_list)
        {
            string _articy_cur = BookC.BC.ConvertLowerCurNameToArticyName(_cur);
            // Maps each UI currency name to its current flow-player value, read under its
            // converted variable name.
            _lower_currencies_dict.Add(_cur, FlowPlayer.GetVariableValueByName(_articy_cur));
        }
                
        // Values are read by the same index as Currencies, so each currency needs a matching
        // formula.
        for (int _i = 0; _i < _calc_results.Currencies.Count; _i++)
        {
            string _cur = _calc_results.Currencies[_i];
        
            string _calc_formula = _calc_results.Values[_i];

            int _calc_results_for_cur = 0;

            foreach(KeyValuePair<string, int> _kvp in _lower_currencies_dict)
            {
                // Names are swapped textually for numbers: with coins at 30, "coins*1.5" becomes
                // "30*1.5".
                _calc_formula = _calc_formula.Replace(_kvp.Key, _kvp.Value.ToString());
            }

            // Only one operator is applied, tested in the order +, -, * and using the first two
            // parts; text left unreplaced makes int.Parse throw FormatException before anything is
            // activated.
            if (_calc_formula.Contains("+"))
            {
                string[] _mt = _calc_formula.Split('+');
                _calc_results_for_cur = int.Parse(_mt[0]) + int.Parse(_mt[1]);
            }
            else if (_calc_formula.Contains("-"))
            {
                string[] _mt = _calc_formula.Split('-');
                _calc_results_for_cur = int.Parse(_mt[0]) - int.Parse(_mt[1]);
            }
            else if (_calc_formula.Contains("*"))
            {
                string[] _mt = _calc_formula.Split('*');
                float _mul_val = float.Parse(_mt[0], System.Globalization.CultureInfo.InvariantCulture) * float.Parse(_mt[1], System.Globalization.CultureInfo.InvariantCulture);

                // Invariant culture lets "1.5" parse on any device locale, and the product is
                // rounded up: 30*1.25 = 37.5 gives 38.
                _calc_results_for_cur = Mathf.CeilToInt(_mul_val);
            }
            else
            {
                _calc_results_for_cur = int.Parse(_calc_formula);
            }

            _calc_results.CalculatedValues.Add(_calc_results_for_cur);
        }
        

        // ACTIVATE OFFER ################

        ActivateOffer(_book_id, _ab_system.Name, _valid_offer_data, _calc_results);
    }

    #endregion


    #region ACTIVATION

    private void ActivateOffer(string _book_id, string _system_name, BOffer _data, BOfferResult _calc_results)
    {
        Debug.Log(string.Format("BOC: ActivateOffer {0} in {1} in system {2}", _data.ID, _book_id, _system_name));

        BOfferGameData _gdata = new BOfferGameData();

        _gdata.BookID = _book_id;
        _gdata.SystemName = _system_name;
        _gdata.OfferID = _data.ID;

        // Timer is in seconds and a second is 10,000,000 ticks; the long casts keep a Timer of
        // 3600 from overflowing int, giving 36,000,000,000 ticks.
        _gdata.FinishDT = DateTime.Now.Ticks + ((long)_data.Timer * (long)10000000);
        _gdata.CalculatedResults = _calc_results;

        _gdata.SpriteName = _data.SpriteName;
        _gdata.ViewFilename = _data.ViewFilename;

        BOfferGameData _last_offer = GetActiveOfferForThisBook(_book_id);
        // The book's previous offer is moved to ExpiredOffers before the new record is added,
        // keeping one active record per book.
        if(_last_offer != null)
        {
            // if user has got offer for this book we will deactivate it
            DeactivateOffer(_book_id, _last_offer.OfferID, false);
        }

        SLData.ActiveOffers.Add(_gdata);
        // Saved before BookC and notifications react to the new offer.
        UpdateSLData();

        BookC.ActivateNewOffer(_gdata.OfferID);

        NotificationsController.Instance.UpdateAllNotifications();
    }

    public void DeactivateOffer(string _book_id, string _offer_id, bool _after_purchase)
    {
        Debug.Log(string.Format("BOC: Deactivate offer {0} in {1}, ap state = {2}", _offer_id, _book_id, _after_purchase.ToString())); 
        
        // The book controller is told first, even when no matching record is found below.
        BookC.DeactivateActiveOffer(_book_id);

        BOfferGameData _active_offer = SLData.ActiveOffers.Find(
            _offer => (_offer.OfferID == _offer_id) && (_offer.BookID == _book_id)
        );

        if (_active_offer != null)
        {
            SLData.ActiveOffers.Remove(_active_offer);

            if (_after_purchase)
            {
                // A purchase files the record under BoughtOffers, anything else under
                // ExpiredOffers; both lists are later used to block re-showing.
                SLData.BoughtOffers.Add(_active_offer);
            }
            else
            {
                SLData.ExpiredOffers.Add(_active_offer);
            }

            UpdateSLData();
            // The slider is relaunched only when a record actually moved.
            GC.MenuUI.SliderUI.Launch();
        }
        else
        {
            Debug.LogError("offer not found in active list");
        }

        // Notifications are refreshed in both cases.
        NotificationsController.Instance.UpdateAllNotifications();
    }
    #endregion

    #region ERRORS


    public void PlanPurchaseOfferRecovering()
    {
        GameController _gc = GameController.instance;

        _gc.MenuUI.OpenInformationWindow(Localiz.G("OfferRecoveringIntroText"), string.Empty, null);
        // Recovery runs 15 seconds later as a coroutine on this component, so disabling or
        // destroying it stops the pending recovery.
        StartCoroutine(_gc.DelaySmth(() => {
            RecoverPurchasedOffer();
        }, 15f));
    }

    private void RecoverPurchasedOffer()
    {
        BOfferGameData _offer_data = null;

        bool _active = false;

        if (SLData.ActiveOffers.Count > 0)
        {
            // Takes the most recently added record, looking in ActiveOffers first, then
            // ExpiredOffers, then BoughtOffers.
            _offer_data = SLData.ActiveOffers[SLData.ActiveOffers.Count - 1];
            _active = true;
        }
        else if  (SLData.ExpiredOffers.Count > 0)
            _offer_data = SLData.ExpiredOffers [SLData.ExpiredOffers.Count - 1];
        else   if(SLData.BoughtOffers.Count > 0)
            _offer_data = SLData.BoughtOffers  [SLData.BoughtOffers.Count - 1];

        if(_offer_data == null)
        {
            GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("OfferRecoveringFailText"), string.Empty, null);
            return;
        }

        // The book is closed and its last-book state cleared before the offer's resources are
        // applied through the save controller.
        BookC.CloseBook(true);

        BookC.ClearLastBook();
        BookC.WasOpenedInThisSession = false;

        BookC.ApplyOfferResourcesThroughSLController(_offer_data);

        // Only an active record is moved, and it goes to ExpiredOffers rather than BoughtOffers.
        if (_active)
            DeactivateOffer(_offer_data.BookID, _offer_data.OfferID, false);

        GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("OfferRecoveringSuccessText"), string.Empty, null);
    }

    #endregion


    #region UI

    public void SuccessPurchaseHandler()
    {
        BOfferGameData _data = GetActiveOfferForThisBook(ActiveBookID);

        // The offer may have expired while the store was busy: the purchase is still honoured.
        if (_data == null && (_data = SLData.ExpiredOffers.FindLast(_offer => _offer.BookID == ActiveBookID)) != null)
        {
            // Moved back to ActiveOffers so the DeactivateOffer call below can find it and file it
            // under BoughtOffers.
            SLData.ExpiredOffers.Remove(_data);
            SLData.ActiveOffers.Add(_data);
        }

        // BookC handles the purchase before the record is moved.
        BookC.OfferSuccessPurchaseHandler();
        DeactivateOffer(_data.BookID, _data.OfferID, true);
    }

    public void RegisterBookUI(Action<int> _timers_handler, BOfferGameData _gdata)
    {
        ActiveTimerHandler = _timers_handler;
        ActiveTimersOffer = _gdata;

        // Sends the remaining seconds at once, without waiting for the next Update tick.
        UpdateTimersHandler();
    }

    public void UnregisterBookUI()
    {
        ActiveTimerHandler = null;
    }

    private void UpdateTimersHandler()
    {
        if (ActiveTimerHandler == null || ActiveTimersOffer == null)
            return;

        TimeSpan _ts = new TimeSpan(ActiveTimersOffer.FinishDT - DateTime.Now.Ticks);
        int _total_seconds = Mathf.FloorToInt((float)_ts.TotalSeconds);

        // Only positive values are sent, so the UI gets no call at or past the end.
        if (_total_seconds > 0)
            ActiveTimerHandler(_total_seconds);
    }

    #endregion


    /// <summary>
    /// With no active offers the countdown is paused; otherwise the UI timer is refreshed and
    /// expiry checked about once per second.
    /// </summary>
    private void Update()
    {
        if (!Initialized)
            return;

        if (SLData.ActiveOffers.Count == 0)
            return;

        CheckOffersExpiredTimer -= Time.deltaTime;

        if(CheckOffersExpiredTimer <= 0f)
        {
            if (ActiveTimerHandler != null)
                UpdateTimersHandler();
            
            CheckIfOffersExpired();

            // Reset to a fixed 1 second, so a long frame does not trigger extra checks.
            CheckOffersExpiredTimer = 1f;
        }
    }

}
