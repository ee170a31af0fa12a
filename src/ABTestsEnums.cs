/*
 * A/B test ids and states, and the value sets each test draws from. The names of ABTestsIDE are
 * matched against the catalogue's test IDs and sent to analytics, so they are data.
 */

public enum ABTestsIDE
{
    RecoveringKeysDuration = 0,
    NotifWindowLocation = 1,
    AndroidRecoveringKeysDuration = 2,
    iOSEnableNotificationsReward = 3,
    EngagementControllerNotifs = 4
}

public enum ABTestsState
{
    Disabled = 0,
    Enabled = 1,
    Constant = 2
}

// iOS recovery time is 4 - value hours.
public enum AB_RecoveringKeysDurationValues
{
    D4Hours = 0,
    D3Hours = 1,
    D2Hours = 2
}

public enum AB_NotifWindowLocationValues
{
    FirstLaunch = 0,
    After2Chapter = 1
}

public enum AB_AndroidRecoveringKeysDurationValues
{
    D3Hours = 0,
    D2Hours = 1
}

public enum AB_iOSEnableNotificationsRewardValues
{
    WithoutReward = 0,
    WithReward = 1
}

public enum AB_EngagementControllerNotifsValues
{
    WithoutNotifs = 0,
    WithNotifs = 1
}
