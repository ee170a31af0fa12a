/*
 * Shows rewarded videos from two sources: the Unity Ads "rewardedVideo" placement first, then an
 * AdMob rewarded video as fallback. Init runs once per process through a static flag, starting
 * both SDKs and preloading an AdMob video. ShowRewardedVideo keeps a single caller callback and a
 * showing flag in static fields. RewardedAdFinished clears the flag and calls back with true only
 * for a Finished result. AdMob reward and close events both end in RewardedAdFinished and request
 * the next video.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;
using UnityEngine.Monetization;

public class AdController : MonoBehaviour
{
    public static bool Initalized;

    /// <summary>
    /// Static, so the one-show-at-a-time guard and pending callback are shared by every
    /// AdController.
    /// </summary>
    private static bool RewardedVideoIsShowing;
    private static Action<bool> RewardedVideoFinishHandler; //rewarded, true - yes, false - close

    //Admob

    private RewardBasedVideoAd rewardBasedVideo;

    //UnityAds

    private string UnityAdsProjectID = "YOUR_UNITY_ADS_GAME_ID";

    public void Init()
    {
        Debug.Log("!AAA AdController.Init() " + Initalized);

        if (Initalized == true)
        {
            return;
        }

        // Set before the SDK calls, so any later Init returns at once.
        Initalized = true;


        //UNITY ADS ANALYTICS
        Monetization.Initialize(UnityAdsProjectID, false);

        InitializeAdmob();
    }

    public void InitializeAdmob()
    {
        string appId = "YOUR_ADMOB_APP_ID";

        // Initialize the Google Mobile Ads SDK
        MobileAds.Initialize(appId);
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;
        // After a rewarded AdMob video both events fire: the reward reports Finished and clears
        // the flag, so the later close, reported as Skipped, is ignored.
        this.rewardBasedVideo.OnAdRewarded += this.AdmobVideoRewardSuccessHandler;
        this.rewardBasedVideo.OnAdClosed += this.AdmobVideoRewardFailHandler;
        this.RequestRewardBasedVideo();
    }

    public void AdmobVideoRewardSuccessHandler(object sender, Reward args)
    {
        Debug.Log("Adc AdmobVideoRewardSuccessHandler ");
        this.RewardedAdFinished(ShowResult.Finished);
        this.RequestRewardBasedVideo();
    }

    public void AdmobVideoRewardFailHandler(object sender, EventArgs args)
    {
        Debug.Log("Adc AdmobVideoRewardFailHandler ");
        this.RewardedAdFinished(ShowResult.Skipped);
        this.RequestRewardBasedVideo();
    }

    private void RequestRewardBasedVideo()
    {
        Debug.Log("Adc RequestRewardBasedVideo ");

        string adUnitId = "YOUR_ADMOB_REWARDED_AD_UNIT_ID";

        AdRequest request = new AdRequest.Builder().Build();
        this.rewardBasedVideo.LoadAd(request, adUnitId);
    }

    public bool CheckRewardedVideo()
    {
        // In the Windows editor an ad is always reported ready.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            return true;
        }

        AnalyticsC.Instance.SendCheckAdvertismentEvent();

        // AdMob is checked only when Unity Ads is not ready; a no-ad analytics event is sent when
        // neither is.
        bool isReady = Monetization.IsReady("rewardedVideo");

        if (!isReady)
        {
            if (this.rewardBasedVideo.IsLoaded())
            {
                Debug.Log("adc admob is loaded");
                isReady = true;
            } else
            {
                AnalyticsC.Instance.SendNoAdvertismentEvent();
            }
        }

        return isReady;
    }

    public void ShowRewardedVideo(Action<bool> _handler)
    {
        // Editor runs skip the ad and grant the reward at once.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            _handler(true);
            return;
        }

        // A call made while a video is showing is dropped, and its handler is never called.
        if (RewardedVideoIsShowing)
        {
            return;
        }

        RewardedVideoIsShowing = true;
        RewardedVideoFinishHandler = _handler;

        if (Monetization.IsReady("rewardedVideo"))
        {
            ShowAdPlacementContent ad = null;
            ad = Monetization.GetPlacementContent("rewardedVideo") as ShowAdPlacementContent;

            if (ad != null)
            {
                // Unity Ads passes its ShowResult straight to RewardedAdFinished.
                ad.Show(RewardedAdFinished);
            }
            else
            {
                GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("VideoRewardNoVideo"), string.Empty, null);
                // Clearing the state lets later calls try again; the handler is not called.
                RewardedVideoIsShowing = false;
                RewardedVideoFinishHandler = null;
            }
        } else
        if (rewardBasedVideo.IsLoaded())
        {
            Debug.Log("adc admob is loaded and show");
            // The outcome arrives through the AdMob events subscribed in InitializeAdmob.
            rewardBasedVideo.Show();
        } else
        {
            Debug.Log("adc admob isnt loaded");
            RewardedVideoIsShowing = false;
            RewardedVideoFinishHandler = null;
            GameController.instance.MenuUI.OpenInformationWindow(Localiz.G("VideoRewardNoVideo"), string.Empty, null);
        }
    }

    private void RewardedAdFinished(ShowResult result)
    {
        Debug.Log("Adc RewardedAdFinished " + result);
        // Only the first result of a show reaches the callback, which gets true only for a
        // finished video.
        if (RewardedVideoIsShowing && RewardedVideoFinishHandler != null)
        {
            RewardedVideoIsShowing = false;
            RewardedVideoFinishHandler(result == ShowResult.Finished);
        }   
    }
}
