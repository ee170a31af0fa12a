using UnityEngine;

// ################## ERRORS ##

/// <summary>
/// Служит для передачи объекта ошибки в функцию обработки
/// Хранит в себе основную информацию о месте возникновения ошибки
/// </summary>
public class LoadBookException
{
    /// <summary>
    /// Имя книги, в которой возникла ошибка
    /// </summary>
    public string BookID;

    /// <summary>
    /// Номер главы, где возникла ошибка
    /// </summary>
    public int ChapterN;

    /// <summary>
    /// Имя объекта, в котором возникла ошибка (задача, сцена и т.п.)
    /// </summary>
    public string ObjectName;

    /// <summary>
    /// Задание типа ошибки
    /// </summary>
    public LoadBookExceptionTypeE Type;

    /// <summary>
    /// Сообщение, соответствующее типу экземпляра Exception
    /// </summary>
    public string Message;

    /// <summary>
    /// Конструктор для создания объекта ошибки из имеющегося объекта стандартного типа
    /// </summary>
    /// <param name="_book_id">Имя книги</param>
    /// <param name="_chapter_n">Номер главы</param>
    /// <param name="_object_name">Имя объекта, в котором возникла ошибка (задача, сцена и т.п.)</param>
    /// <param name="_type">Тип ошибки</param>
    /// <param name="_e">Исходное исключение</param>
    public LoadBookException(string _book_id, int _chapter_n, string _object_name, LoadBookExceptionTypeE _type, System.Exception _e)
    {
        BookID      = _book_id;
        ChapterN    = _chapter_n;
        ObjectName  = _object_name;
        Type        = _type;

        Message     = _e.Message;
    }    
}

/// <summary>
/// Класс, обрабатывающий ошибки, возникающие при загрузке книги, и предлагающий возможные исправления
/// </summary>
public static class BookLoadSolver
{
    /// <summary>
    /// Активация обработчика загрузки
    /// </summary>
    /// <param name="_book_id">Имя сбойной книги</param>
    /// <param name="_exception">Объект ошибки</param>
    public static void Activate(string _book_id, LoadBookException _exception)
    {
        if (LastRecoveringTime != -1 && (Time.timeSinceLevelLoad - LastRecoveringTime < 10f))
            return;
        LastRecoveringTime = Time.timeSinceLevelLoad;

        RecoveringWasActivated = true;

        GameController _gc = GameController.instance;

        BookLoadData _bdata = _gc.DataC.GetBookData(_book_id);                        

        _gc.MenuUI.OpenInformationWindow(Localiz.G("StoryRecoveringIntroWindowText"), Localiz.G("StoryRecoveringIntroWindowButton"), null);

        // Определяем, какую из возможных последних глав нужно считать последней
        // На данный момент это либо последняя пройденная глава, либо глава, которую грузила книга в момент возникновения ошибки
        // Это определяется с помощью снэпшотов
        // В зависимости от момента возникновения ошибки может потребоваться перейти на следующую главу
        
        StorySnapshot _last_finish = _bdata.GetSnapshot(ESnapshotType.LastDialogPhrase);
        StorySnapshot _last_start  = _bdata.GetSnapshot(ESnapshotType.LastChapterStart) ?? _last_finish;

        int _last_finish_n = -1;
        int _last_start_n  = -1;

        if(_last_finish != null) _last_finish_n = _last_finish.CurrentChapterIndex;
        if(_last_start  != null) _last_start_n  = _last_start.CurrentChapterIndex;

        int _max_chapter_n = Mathf.Max(_last_start_n, _last_finish_n);

        // Если книга не запустилась, требуется перейти на следующую главу
        int _max_index = _max_chapter_n + ((_exception.Type == LoadBookExceptionTypeE.FailBookLoading) ? 1 : 0);

        var _csc = _gc.ServerM.getBookInfoByID(_book_id).Profile;
        int _max_chapter_count = _csc.GetAvailableChaptersCount(ShopInfo.GetVIPSubscriptionState());
        if (_max_index > _max_chapter_count - 1)
            _max_index = _max_chapter_count - 1;

        // Изменение данных в кэше

        // Ассет-грид очищается полностью
        _bdata.ClearAssetsGridAndDonloadedChapterInfo();
             
        // Последняя сохраненная глава устанавливается на последнее завершенное действие
        _bdata.NeedToInitializeNewChapter = true;

        Debug.Log("!!_max_index " + _max_index);
        if (_last_start != null)
        {
            _last_start.CurrentChapterIndex = _max_index;
            _last_start.Type = ESnapshotType.LastDialogPhrase;
            _bdata.SetSnapshot(ESnapshotType.LastDialogPhrase, _last_start);
        }

        _gc.DataC.SetBookData(_book_id, _bdata);

        // Включение последней сохраненной главы
        _gc.BookC.ClearLastBook();
        _gc.MenuUI.PreBookUI.Open(_book_id, false);
        _gc.MenuUI.PreBookUI.LoadNextChapter(true);

        if (_gc.DataC.Data.Stats.BookLoadSolverExistAtFirstInstall)
        {
            AnalyticsC.Instance.SendBookLoadSolverEvent(_exception);
        }
    }

    /// <summary>
    /// Функция, вызываемая при входе в стартовую карту для выдачи поощрения за успешное восстановление
    /// </summary>
    public static void CheckRewardAfterSolving()
    {
        if(RecoveringWasActivated)
        {         
			var _gc = GameController.instance;
            if (!_gc.DataC.Data.Stats.BookLoadSolverExistAtFirstInstall)
            {
                _gc.MenuUI.OpenInformationWindow(
                    Localiz.G("StoryRecoveringAfterCrashText"),
                    Localiz.G("StoryRecoveringAfterCrashButtonGet"),
                    () => {
                        _gc.DataC.ChangeCurrencies(50, 5, true);
                       
                            _gc.MenuUI.OpenAskWindow(Localiz.G("StoryRecoveringSuccessText"), _result =>
                            {
                                if (_result)
                                    _gc.OpenMarketPage();
                            },
                                new string[] { Localiz.G("StoryRecoveringAfterCrashButtonRateYes"), Localiz.G("StoryRecoveringAfterCrashButtonRateNo") }
                            );                    
                    }
                );
            }
            RecoveringWasActivated = false;
        }       
    }

	public static float LastRecoveringTime = -1f;
    public static bool RecoveringWasActivated = false;
}
