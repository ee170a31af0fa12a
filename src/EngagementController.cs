/*
 * Keeps the record of the player's last sessions in the save: Init adds this session to the list
 * it is given, drops the oldest beyond MaxSessions, and the session's duration grows while the
 * game runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EngagementController : MonoBehaviour
{
    private const int MaxSessions = 10;

    private UserSessionData CurrentSession;

    public void Init(List<UserSessionData> _last_sessions)
    {
        CurrentSession = new UserSessionData();
        CurrentSession.StartDT = DateTime.Now;
        CurrentSession.Duration = 0;

        _last_sessions.Add(CurrentSession);
        if (_last_sessions.Count > MaxSessions)
        {
            _last_sessions.RemoveRange(0, _last_sessions.Count - MaxSessions);
        }
    }

    void Update()
    {
        if (CurrentSession != null)
        {
            CurrentSession.Duration += Time.deltaTime;
        }
    }
}
