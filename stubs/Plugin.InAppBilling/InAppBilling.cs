// Stand-in for Plugin.InAppBilling, a billing service that can't be reached from here. It connects
// and answers unpaid: the account owns nothing unless a test's own call gives it a purchase
// (GiveOwnedPurchase); no start, setting or other stand-in of the app does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Refunded, Purchasing, Failed, Restored, Deferred, PaymentPending, Unknown }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        /// <summary>For tests only: what the store account owns from now on.</summary>
        public void GiveOwnedPurchase(InAppBillingPurchase purchase) => owned.Add(purchase);

        /// <summary>For tests only: the account owns nothing again.</summary>
        public void ClearOwnedPurchases() => owned.Clear();

        public Task<bool> ConnectAsync(bool enablePendingPurchases) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.ToList());

        /// <summary>Nothing is bought here: only a purchase the account already owns comes back.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId) =>
            Task.FromResult(owned.FirstOrDefault(p => p.ProductId == productId));

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            var purchase = owned.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
            if (purchase != null)
            {
                purchase.IsAcknowledged = true;
            }
            return Task.FromResult(purchase != null);
        }
    }
}
