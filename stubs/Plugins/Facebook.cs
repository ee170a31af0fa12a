/*
 * Stand-in for the Facebook SDK for Unity (Facebook.Unity): initialization succeeds, and the app link's target_url
 * is the environment setting FB_APP_LINK (no target_url when it is not set).
 */
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppLinkResult : IResult
    {
    }

    public delegate void FacebookDelegate<T>(T _result) where T : IResult;

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action _on_init_complete)
        {
            // Init marks the SDK initialized and runs the callback at once, inside the call,
            // whereas the Facebook SDK reports completion later, once its native side is ready.
            IsInitialized = true;
            UnityEngine.Debug.Log("[Facebook] initialized");
            if (_on_init_complete != null)
            {
                _on_init_complete();
            }
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("[Facebook] app activated");
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> _callback)
        {
            var result = new AppLinkResult();
            string link = Environment.GetEnvironmentVariable("FB_APP_LINK");
            if (!string.IsNullOrEmpty(link))
            {
                result.ResultDictionary["target_url"] = link;
            }
            _callback(result);
        }

        class AppLinkResult : IAppLinkResult
        {
            public IDictionary<string, object> ResultDictionary { get; private set; }

            public AppLinkResult()
            {
                ResultDictionary = new Dictionary<string, object>();
            }
        }
    }
}
