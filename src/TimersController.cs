/*
 * Gets the current UTC time from a list of NTP servers through the anti-cheat
 * TimeCheatingDetector, and falls back to an HTTP time request when every server fails or answers
 * with an implausible time. Time requests queue their callbacks in one shared list, so overlapping
 * callers share a single lookup and all receive the same ticks, or -1 on failure. Each successful
 * answer also records how far the device clock is from the fetched time, and GetLocalDiffInSeconds
 * uses that offset without a network call. A separate internet check walks the same server list,
 * and Update stops it after four seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.Detectors;

public class TimersController : MonoBehaviour
{
    private float CheckTimer = 10;

    // MAIN CLASS
    public static TimersController Instance
    {
        get
        {
            return instance;
        }
    }
    private static TimersController instance = null;

    // CALLS
    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before Init, so the first
        // instance and its queued callbacks stay in place.
        if (instance != null && instance != this)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        else
        {
            instance = this;
        }

        // Requires a TimeCheatingDetector on the same GameObject; the NTP-only mode is set before
        // any request goes out.
        TCD = gameObject.GetComponent<TimeCheatingDetector>();
        TCD.SetOnlyNTPRequestsMode();
        Init();
        GameObject.DontDestroyOnLoad(gameObject);
    }
    private void Init()
    {
        // Both lookup chains step through this array by index, so its order is the order of
        // attempts.
        NTPServers = new string[]
        { 
            "pool.ntp.org",
            "ru.pool.ntp.org",
            "ntp1.vniiftri.ru",
            "ntp1.stratum2.ru"
        };
        NTPCheckIsRunning = false;
        NeedUTCTimeHandlers = new List<Action<long>>();
    } 

    // PUBLIC API
    public void GetFinalTime(int _seconds, Action<long> _handler)
    {
        // Example: with 60 seconds, a result of T ticks becomes T + 600,000,000, since one second
        // is 10,000,000 ticks; -1 passes through unchanged as the failure signal.
        GetRealUTCTime((long _ticks) =>
        {
            if (_ticks != -1)
            {
                _handler(_ticks + TimeSpan.TicksPerSecond * _seconds);
            }
            else
            {
                _handler(-1);
            }
        });
    }

    public int GetLocalDiffInSeconds(long _cticks, bool _with_time_zonew = false, bool _with_negative = false)
    {
        // Adding the recorded offset moves the stamp onto the device clock, so no network call is
        // needed; the offset stays 0 until a lookup has succeeded.
        TimeSpan diff = new DateTime(_cticks + UTC_LocalServer_Offset) - DateTime.UtcNow;

        // A span over 1000 days is treated as invalid and gives 0.
        if (diff.TotalDays > 1000) return 0;

        int sec = Mathf.RoundToInt((float)diff.TotalSeconds);
        // UtcNow minus Now is the negated local zone offset; in a zone three hours ahead of UTC
        // this subtracts 10,800 seconds.
        if (_with_time_zonew) sec += Mathf.RoundToInt((float)(DateTime.UtcNow - DateTime.Now).TotalSeconds);
        // Unless negatives are asked for, a past or current stamp clamps to 0, so -5 becomes 0.
        if (!_with_negative && sec <= 0) return 0;
        return sec;
    }

    /// <summary>
    /// The handler's bool is false when the time could not be fetched or the span exceeds 1000
    /// days, with 0 seconds in both cases.
    /// </summary>
    public void GetRealDiffInSeconds(long _cticks, Action<bool, int> _handler, bool _with_time_zonew = false, bool _with_negative = false)
    {
        Action<TimeSpan> _result_handler = (TimeSpan _span) =>
        {
            if (_span.TotalDays > 1000)
            {
                _handler(false, 0);
                return;
            }

            int _sec = Mathf.RoundToInt((float)_span.TotalSeconds);

            if (_with_time_zonew) _sec += Mathf.RoundToInt((float)(DateTime.UtcNow - DateTime.Now).TotalSeconds);

            if (!_with_negative && _sec <= 0)
            {
                _handler(true, 0);
                return;
            }

            _handler(true, _sec);
        };

        GetRealUTCTime((long _ticks) =>
        {
            if (_ticks != -1)
            {
                // The stamp is compared with the fetched real time rather than with the device
                // clock.
                _result_handler(new DateTime(_cticks) - ConvertTicksToUTC_DT(_ticks));
                return;
            }
            else _handler(false, 0);
        });
    }

    /// <summary>
    /// Only starts a lookup; the offset is stored inside SendUTCTicksToAllNeededHandlers, and this
    /// callback does nothing.
    /// </summary>
    public void GetLocalServerUTCOffset()
    {
        GetRealUTCTime((long _ticks) =>
        {
        });
    }

    public void CheckInternet(Action<bool> _handler)
    {
        // A call made while a check runs returns without ever invoking its handler.
        if (INTPCheckIsRunning) return;
        CheckInternetTimer = 0;
        CheckInternetHandler = _handler;
        // Raising the id makes answers still in flight from an earlier, timed-out check ignored.
        INTPCheckID++;
        _checkInternetIteration(-1);
    }
    private void _checkInternetIteration(double _time)
    {
        // -1 covers both the start of a check and a callback that delivered -1; either way, the
        // next server is tried.
        if (_time == -1) //Passing first argument
        {
            if (!INTPCheckIsRunning)
            {
                INTPCheckIsRunning = true;
                INTPCounter = 0;
            }
            else
            {
                INTPCounter++;
            }

            // Running out of servers with no reply reports no connection.
            if (INTPCounter >= NTPServers.Length)
            {
                INTPCheckIsRunning = false;
                if (CheckInternetHandler != null) CheckInternetHandler(false);
            }
            else
            {
                // An answer that comes after this check timed out, or after a newer check began, is dropped.
                int _check_id = INTPCheckID;
                TCD.GetOnlineTimeAsync(NTPServers[INTPCounter], (double _t) =>
                {
                    if (INTPCheckIsRunning && _check_id == INTPCheckID) _checkInternetIteration(_t);
                });
            }
        }

        else
        {
            // Any value other than -1 counts as a reply, so the connection is confirmed whatever
            // time it carries.
            INTPCheckIsRunning = false;
            if (CheckInternetHandler != null) CheckInternetHandler(true);
        }
    }

    // DATA BLOCK
    private TimeCheatingDetector TCD;

    private string[] NTPServers;
    /// <summary>
    /// Index of the server being tried in the time lookup; INTPCounter plays the same role for the
    /// internet check.
    /// </summary>
    private int NTPCounter;
    private bool NTPCheckIsRunning;

    private int INTPCounter;
    /// <summary>
    /// Generation number of the current internet check, compared inside each server callback.
    /// </summary>
    private int INTPCheckID;
    private bool INTPCheckIsRunning;
    private float CheckInternetTimer;
    private Action<bool> CheckInternetHandler;

    /// <summary>
    /// Device UtcNow ticks minus fetched real ticks; this is positive when the device clock runs
    /// ahead.
    /// </summary>
    private long UTC_LocalServer_Offset;

    /// <summary>
    /// Callers waiting on the lookup in progress; the list is emptied after each result.
    /// </summary>
    private List<Action<long>> NeedUTCTimeHandlers;

    // DATA FUNCTIONS
    private void GetRealUTCTime(Action<long> _handler)
    {
        NeedUTCTimeHandlers.Add(_handler);

        // While a lookup is running, this handler just waits for its result.
        if (NTPCheckIsRunning) return;

        GetNTPTimeHandler(-1);
    }
    private void GetNTPTimeHandler(double _time)
    {
        // The HTTP fallback delivers either the converted ticks or -1 to every waiting handler,
        // and ends the lookup.
        Action _get_from_server = () =>
        {
            ServerTimeRequest stReq = new ServerTimeRequest();
            stReq.StartAsync("http://api.example/time.php",
            (long _mills) =>
            {
                DateTime tempNTPDateTime = ConvertNTPTimeToUTC_DT(_mills);
                long tempLTicks = tempNTPDateTime.Ticks;

                Debug.Log("got time from server");

                SendUTCTicksToAllNeededHandlers(tempLTicks);
                NTPCheckIsRunning = false;
            },
            (string _error) =>
            {
                NTPCheckIsRunning = false;
                SendUTCTicksToAllNeededHandlers(-1);
            }
            );
        };
        

        if (_time == -1) //Passing first argument
        {
            if (!NTPCheckIsRunning)
            {
                NTPCheckIsRunning = true;
                NTPCounter = 0;
            }
            else
            {
                NTPCounter++;
            }

            if (NTPCounter >= NTPServers.Length) //NTP Error or All Servert Checked
            {
                _get_from_server();
            }
            else
            {
                // The callback re-enters this method, so a -1 answer moves on to the next server
                // and a real value goes to the branch below.
                TCD.GetOnlineTimeAsync(NTPServers[NTPCounter], GetNTPTimeHandler);
            }
        }

        else
        {
            long _mills = (long)_time;

            DateTime tempNTPDateTime = ConvertNTPTimeToUTC_DT(_mills);
            long tempLTicks = tempNTPDateTime.Ticks;

            Debug.Log("got time from ntp");

            // A zero or pre-2000 result is treated as a bad answer and goes straight to the HTTP
            // fallback instead of to the next server.
            if (tempNTPDateTime.Year < 2000 || _mills == 0)
            {
                _get_from_server();
                return;
            }

            NTPCheckIsRunning = false;
            SendUTCTicksToAllNeededHandlers(tempLTicks);
        }
    }

    public static DateTime ConvertNTPTimeToUTC_DT(long _mills)
    {
        // Example: 1,500 ms becomes 15,000,000 ticks after the 1900 epoch.
        return new DateTime(new DateTime(1900, 1, 1).Ticks + _mills * TimeSpan.TicksPerMillisecond);
    }
    public static DateTime ConvertTicksToUTC_DT(long _ticks)
    {
        return new DateTime(_ticks);
    }
    private void SendUTCTicksToAllNeededHandlers(long _ticks)
    {
        // The offset is refreshed only on success, so a failed lookup keeps the last known value.
        if (_ticks != -1) UTC_LocalServer_Offset = DateTime.UtcNow.Ticks - _ticks;
        for (int i = 0; i < NeedUTCTimeHandlers.Count; i++)
        {
            if (NeedUTCTimeHandlers[i] != null) NeedUTCTimeHandlers[i] (_ticks);
        }
        // A new list replaces the old one, so each queued handler runs once per lookup.
        NeedUTCTimeHandlers = new List<Action<long>>();
    }

    // EVENTS EXECUTE
    private void Update()
    {
        if (INTPCheckIsRunning)
        {
            CheckInternetTimer += Time.deltaTime;
            // The four-second limit covers the whole check across all servers, not each server
            // separately.
            if (CheckInternetTimer > 4)
            {
                INTPCheckIsRunning = false;
                if (CheckInternetHandler != null)
                    CheckInternetHandler(false);

                // The handler is cleared so that this check does not call it again.
                CheckInternetHandler = null;
                CheckInternetTimer = 0;
            }
        }
    }
}
