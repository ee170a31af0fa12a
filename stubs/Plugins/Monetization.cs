/*
 * Stand-in for the Unity Ads Monetization SDK (UnityEngine.Monetization): once initialized every placement is
 * ready, and a shown ad reports that it was watched to the end.
 */
namespace UnityEngine.Monetization
{
    public enum ShowResult { Failed, Skipped, Finished }

    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public class PlacementContent
    {
        public string placementId { get; private set; }

        internal PlacementContent(string _placement_id)
        {
            placementId = _placement_id;
        }
    }

    public class RewardablePlacementContent : PlacementContent
    {
        internal RewardablePlacementContent(string _placement_id) : base(_placement_id)
        {
        }
    }

    public class ShowAdPlacementContent : RewardablePlacementContent
    {
        internal ShowAdPlacementContent(string _placement_id) : base(_placement_id)
        {
        }

        public void Show(ShowAdFinishCallback finishCallback)
        {
            Debug.Log("[Ads] video ad '" + placementId + "' shown to the end");
            if (finishCallback != null)
            {
                finishCallback(ShowResult.Finished);
            }
        }
    }

    public static class Monetization
    {
        static bool initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            initialized = true;
            Debug.Log("[Ads] initialized, game id " + gameId + (testMode ? " (test mode)" : ""));
        }

        public static bool IsReady(string placementId)
        {
            // The placement id is ignored, so every placement counts as ready once Initialize has
            // run; the Unity Ads SDK reports readiness per placement after its content loads.
            return initialized;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return initialized ? new ShowAdPlacementContent(placementId) : null;
        }
    }
}
