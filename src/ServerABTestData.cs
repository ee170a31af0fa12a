/*
 * An A/B test of the catalogue with its state and constant value per platform.
 */
using System;

[Serializable]
public class ServerABTestData
{
    public string ID;
    public ServerABTestPlatforms Platforms;
}

[Serializable]
public class ServerABTestPlatforms
{
    public ServerABTestPlatformData Android;
    public ServerABTestPlatformData iOS;
}

[Serializable]
public class ServerABTestPlatformData
{
    public ABTestsState State;
    public int ConstantValue;
}
