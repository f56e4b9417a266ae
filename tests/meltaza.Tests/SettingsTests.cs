using Plugin.InAppBilling;
using Xunit;

namespace meltaza.Tests
{
    /// <summary>Settings and subscriptions, and the purchase state at start.</summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsOpenTheirPagesTheStoreAndTheMail()
        {
            var session = new AppSession();

            // The version has three parts, and without a purchase it is marked Non Premium.
            Assert.Contains("label lblVersion: Ver. 1.0.0 (Non Premium)", session.Do("tap settings.png"));
            Assert.Contains("web page: https://app-docs.example/meltaza/info.html", session.Do("tap Information"));
            Assert.Contains("web page: https://app-docs.example/privacypolicy/privacy.html", session.Do("back", "tap Privacy policy"));
            Assert.Contains("store listing: market://details?id=com.norvatec.meltaza", session.Do("back", "tap Store page"));
            // Premium opens the same store listing as Store page.
            Assert.Contains("store listing: market://details?id=com.norvatec.meltaza", session.Do("tap Premium"));
            Assert.Contains("store review: market://details?id=com.norvatec.meltaza", session.Do("tap Write a review"));
            Assert.Contains("mail: to support@app-contact.example / subject ", session.Do("tap Contact us"));
            // The "i" button opens the LICENSE page.
            Assert.Contains("web page: LICENSE", session.Do("back", "tap i"));
        }

        [Fact]
        public void APurchaseOwnedAtStartIsRestoredAndShownAsPremium()
        {
            var session = new AppSession(owned: AppSession.Complete());

            Assert.Contains("(LoginPage)", session.Screen);
            // A purchase owned at start must already be restored while the login page shows, with
            // no sign-in.
            Assert.Equal("Ts", App.isPurchased);
            Assert.Equal("TsComplete", App.isPurchasedComplete);
            Assert.Contains("label lblVersion: Ver. 1.0.0 (Premium)", session.Do("tap settings.png"));
        }

        [Fact]
        public void SubscribeTakesWhatBillingReports()
        {
            var session = new AppSession();
            var year = session.Do("tap settings.png", "tap Standard year");
            Assert.Contains("[button subscribeButton] Subscribe", year);
            Assert.Contains("-- Standard year", year);

            session.Do("tap Subscribe");
            // Nothing is owned yet, so subscribing leaves the flag empty.
            Assert.Equal("", App.isPurchased);

            // The purchase is made owned during the session, and the next Subscribe must take it.
            CrossInAppBilling.Current.GiveOwnedPurchase(AppSession.Complete());
            session.Do("tap Subscribe");
            Assert.Equal("Ts", App.isPurchased);
            Assert.Equal("TsComplete", App.isPurchasedComplete);

            Assert.Contains("(standardMonthPage)", session.Do("back", "tap Standard month", "tap Subscribe"));
            // The Complete purchase is still owned, yet subscribing on the month page sets
            // isPurchased back to empty.
            Assert.Equal("", App.isPurchased);
        }
    }
}
