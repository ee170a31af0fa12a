/*
 * Holds per-user A/B test assignments and turns them into gameplay values and analytics segments.
 * Init stores the server's test list and LoadUserData stores the user's saved assignments. Both
 * are static shared state and must be set before generation or any getter runs.
 * GenerateABUserDataOnFirstLaunch builds assignments from the server list for the current platform
 * and returns them without storing them, since UserData is only set through LoadUserData. The
 * typed getters each look up one assignment and fall back to a disabled, zero-valued record when
 * the user has none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class AB_Controller {
    static List<ABTestUserData> UserData;
    static List<ServerABTestData> ServerData;

    public static void Init (List<ServerABTestData> _server_data) {
        ServerData = _server_data;
    }
    public static void LoadUserData (List<ABTestUserData> _data) {
        UserData = _data;
    }
    /// <summary>
    /// Matches by the string form of each ID, so the server record's ID only has to print the same
    /// name as the enum value. Returns null when the server list has no such test, and ServerData
    /// must already be set by Init.
    /// </summary>
    static ServerABTestData GetServerABData (ABTestsIDE _id) {
        return ServerData.Find (delegate (ServerABTestData _t) { return _t.ID.ToString () == _id.ToString (); });
    }
    /// <summary>
    /// Never returns null: a missing assignment becomes a fresh Disabled record with Value 0, which
    /// is not added to UserData. Requires LoadUserData to have run first.
    /// </summary>
    static ABTestUserData GetUserABData (ABTestsIDE _id) {
        var data = UserData.Find (delegate (ABTestUserData _t) { return _t.ID == _id; });
        if (data == null) {
            data = new ABTestUserData ();
            data.ID = _id;
            data.State = ABTestsState.Disabled;
            data.Value = 0;
        }
        return data;
    }
    /// <summary>
    /// Builds one assignment for each ABTestsIDE value the server knows. Values with no server
    /// record are skipped, so later lookups of them fall back to the Disabled default. _old_user
    /// forces every generated entry to Disabled with Value 0, so existing players get no variant.
    /// </summary>
    public static List<ABTestUserData> GenerateABUserDataOnFirstLaunch (bool _old_user) {
        var _temp_list = new List<ABTestUserData> ();
        foreach (ABTestsIDE _ab_id in System.Enum.GetValues (typeof (ABTestsIDE))) {
            var _new_ui_data = new ABTestUserData ();
            var _server_data = GetServerABData (_ab_id);
            if (_server_data==null) {
            	continue;
            }
            // Any platform other than Android reads the iOS settings.
            var _platform_server_data = GameController.GetPlatform () == RuntimePlatform.Android ? _server_data.Platforms.Android : _server_data.Platforms.iOS;
            _new_ui_data.ID = _ab_id;
            if (!_old_user) {
                _new_ui_data.State = _platform_server_data.State;
                // Enabled tests get a random bucket for each user. An ID not listed in the switch
                // keeps whatever Value the new record starts with.
                if (_new_ui_data.State == ABTestsState.Enabled) {
                    switch (_ab_id) {
                        case ABTestsIDE.RecoveringKeysDuration:
                            // Random.RandomRange with int bounds excludes the upper bound, so this
                            // picks bucket 0, 1 or 2; the other tests pick 0 or 1.
                            _new_ui_data.Value = Random.RandomRange (0, 3);
                            break;
                        case ABTestsIDE.NotifWindowLocation:
                            _new_ui_data.Value = Random.RandomRange (0, 2);
                            break;
                        case ABTestsIDE.AndroidRecoveringKeysDuration:
                            _new_ui_data.Value = Random.RandomRange (0, 2);
                            break;
                        case ABTestsIDE.iOSEnableNotificationsReward:
                            _new_ui_data.Value = Random.RandomRange (0, 2);
                            break;
                        case ABTestsIDE.EngagementControllerNotifs:
                            _new_ui_data.Value = Random.RandomRange (0, 2);
                            break;
                    }
                    SetAnalyticsSegment (_ab_id, _new_ui_data.Value);
                } else if (_new_ui_data.State == ABTestsState.Constant) {
                    // Constant tests give every new user the same server-chosen value but still
                    // report it as a segment.
                    _new_ui_data.Value = _platform_server_data.ConstantValue;
                    SetAnalyticsSegment (_ab_id, _new_ui_data.Value);
                }
            } else {
                _new_ui_data.State = ABTestsState.Disabled;
                _new_ui_data.Value = 0;
            }
            Debug.Log ("!!! generated ab " + _ab_id.ToString () + " " + JsonUtility.ToJson (_new_ui_data));
            _temp_list.Add (_new_ui_data);
        }
        return _temp_list;
    }

    /// <summary>
    /// Reports the assignment as a user segment keyed "AB_" plus the test name, with the value cast
    /// to that test's value enum and printed by name. For example, NotifWindowLocation with value 1
    /// sends key AB_NotifWindowLocation and the name of member 1 of AB_NotifWindowLocationValues.
    /// An ID missing from the switch sends an empty segment, and a value with no enum member prints
    /// as its number.
    /// </summary>
    static void SetAnalyticsSegment (ABTestsIDE _id, int _value) {
        Debug.Log ("!! AB SetAnalyticsSegment " + _id.ToString () + " " + _value);
        string _key = "AB_" + _id.ToString ();
        string _segment = string.Empty;
        switch (_id) {
            case ABTestsIDE.RecoveringKeysDuration:
                _segment = ((AB_RecoveringKeysDurationValues) _value).ToString ();
                break;
            case ABTestsIDE.NotifWindowLocation:
                _segment = ((AB_NotifWindowLocationValues) _value).ToString ();
                break;
            case ABTestsIDE.AndroidRecoveringKeysDuration:
                _segment = ((AB_AndroidRecoveringKeysDurationValues) _value).ToString ();
                break;
            case ABTestsIDE.iOSEnableNotificationsReward:
                _segment = ((AB_iOSEnableNotificationsRewardValues) _value).ToString ();
                break;
            case ABTestsIDE.EngagementControllerNotifs:
                _segment = ((AB_EngagementControllerNotifsValues) _value).ToString ();
                break;
        }
        AnalyticsC.Instance.SetUserSegmentation (_key, _segment);
    }
    /// <summary>
    /// Re-sends segments from the loaded assignments. Unlike generation, it sends only Enabled
    /// tests and skips Constant ones.
    /// </summary>
    public static void UpdateAnalyticsSegments () {
        foreach (var _ab_data in UserData) {
            if (_ab_data.State == ABTestsState.Enabled) {
                SetAnalyticsSegment (_ab_data.ID, _ab_data.Value);
            }
        }
    }
    public static AB_EngagementControllerNotifsValues GetABEngagementControllerNotifs () {
        var ab_data = GetUserABData (ABTestsIDE.EngagementControllerNotifs);
        return (AB_EngagementControllerNotifsValues) ab_data.Value;
    }
    public static AB_AndroidRecoveringKeysDurationValues GetABAndroidRecoveringKeysDuration () {
        var ab_data = GetUserABData (ABTestsIDE.AndroidRecoveringKeysDuration);
        return (AB_AndroidRecoveringKeysDurationValues) ab_data.Value;
    }
    public static AB_iOSEnableNotificationsRewardValues GetABiOSEnableNotificationsReward () {
        var ab_data = GetUserABData (ABTestsIDE.iOSEnableNotificationsReward);
        return (AB_iOSEnableNotificationsRewardValues) ab_data.Value;
    }
    /// <summary>
    /// A Disabled test yields After2Chapter instead of casting Value, while Enabled and Constant
    /// tests use the stored value.
    /// </summary>
    public static AB_NotifWindowLocationValues GetABNotifyWindowLocation () {
        var ab_data = GetUserABData (ABTestsIDE.NotifWindowLocation);
        if (ab_data.State == ABTestsState.Disabled) {
            return AB_NotifWindowLocationValues.After2Chapter;
        } else {
            return (AB_NotifWindowLocationValues) ab_data.Value;
        }
    }
    /// <summary>
    /// On iPhone with the test not Disabled, the hours are 4 minus the bucket, so buckets 0, 1 and
    /// 2 give 4, 3 and 2 hours; a Constant test's server value is used the same way. Android
    /// ignores this test and uses its own: D2Hours gives 2 and any other value gives 3. All other
    /// platforms, and iPhone with the test Disabled, get 4.
    /// </summary>
    public static int GetABKeyRecoveringTimeInHours () {
        var ab_data = GetUserABData (ABTestsIDE.RecoveringKeysDuration);
        if (ab_data.State != ABTestsState.Disabled && GameController.GetPlatform () == RuntimePlatform.IPhonePlayer) {
            return 4 - ab_data.Value;
        } else {
            if (GameController.GetPlatform () == RuntimePlatform.Android) {
                if (AB_Controller.GetABAndroidRecoveringKeysDuration () == AB_AndroidRecoveringKeysDurationValues.D2Hours) {
                    return 2;
                } else {
                    return 3;
                }
            } else {
                return 4;
            }
        }
    }
}
