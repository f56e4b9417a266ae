// Stand-in for Plugin.StoreReview: no app store is here, so it shows on the stand-in phone's
// screen (standard output) where the store would open.
using System;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static bool IsSupported => true;

        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        public void OpenStoreListing(string appId) => Console.WriteLine("store listing: " + appId);

        public void OpenStoreReviewPage(string appId) => Console.WriteLine("store review: " + appId);
    }
}
