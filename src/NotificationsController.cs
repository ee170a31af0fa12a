/*
 * Local notifications. UpdateAllNotifications drops everything scheduled and, while the player has
 * confirmed push, schedules one for the moment all keys are recovered and one for the end of the
 * nearest active book offer.
 */
using System;
using UnityEngine;
using LocalNotifications;

public class NotificationsController : MonoBehaviour
{
    public static NotificationsController Instance { get; private set; }

    private bool Initialized = false;

    public void Init()
    {
        Instance = this;
        Initialized = true;
    }

    // The game may pause before start-up has loaded the save; nothing is scheduled until Init.
    public void UpdateAllNotifications()
    {
        if (!Initialized)
        {
            return;
        }

        NotificationCenter.CancelAll();

        GameController _gc = GameController.instance;
        if (!_gc.DataC.Data.Stats.PlayerConfirmedPush)
        {
            return;
        }

        int _keys_s = _gc.KeysC.GetAllKeysRecoveringTimer();
        if (_keys_s > 0)
        {
            Schedule("NotifKeysRecoveredTitle", "NotifKeysRecoveredText", _keys_s);
        }

        int _offer_s = _gc.BOffersC.GetNearestActiveOfferEnd();
        if (_offer_s > 0)
        {
            Schedule("BookOfferTitle", "BookOfferDescription", _offer_s);
        }
    }

    private void Schedule(string _title_key, string _text_key, int _seconds)
    {
        LocalizController _localiz = GameController.instance.LocalizC;
        NotificationCenter.Schedule(_localiz.GetGeneralDictString(_title_key), _localiz.GetGeneralDictString(_text_key),
            DateTime.UtcNow.AddSeconds(_seconds));
    }

    public bool IsNotificationsEnabled()
    {
        return NotificationCenter.NotificationsEnabled;
    }

    public bool IsNotificationsAllowed()
    {
        return NotificationCenter.PermissionGranted;
    }
}
