/*
 * Runs the app's subscription purchase and restore flows through Plugin.InAppBilling and records
 * the outcome in two shared string flags on meltaza.App, which other code reads. Each method
 * connects to the billing service, makes one store request, maps the resulting product id to a
 * pair of flag values, and disconnects in a finally block, so every connect attempt is paired with
 * a disconnect. Failures show an alert on Application.Current.MainPage, which therefore must be
 * set, and clear both flags. The returned bool is true whenever a purchase in an accepted state
 * came back, even if its product id matched neither known id.
 */
#pragma warning disable 1591
using System;
using System.Linq;

using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.InAppBilling;

namespace PurchaseVerification
{
    /// <summary>
    /// Has only static methods and no fields, so the only state these calls leave behind is in
    /// meltaza.App.
    /// </summary>
    internal class PurchaseManager
    {
        /// <summary>
        /// Buys productId as a subscription. Returns false on a failed connection, a null purchase,
        /// a pending Android payment or any exception, and true otherwise.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> PurchaseProductAsync(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            bool result = false;
            try
            {
                var connected = await billing.ConnectAsync(true);
                // A failed connection still passes through the finally block, so DisconnectAsync
                // runs even when ConnectAsync returned false.
                if (!connected)
                {
                    await Application.Current.MainPage.DisplayAlert("エラー", "商品に接続できません。", "OK");
                    meltaza.App.isPurchased = "";
                    meltaza.App.isPurchasedComplete = "";
                    result = false;
                }
                else
                {
                    var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, null);
                    // A null purchase clears both flags without showing an alert.
                    if (purchase == null)
                    {
                        meltaza.App.isPurchased = "";
                        meltaza.App.isPurchasedComplete = "";
                        result = false;
                    }
                    else
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            // A pending Android payment shows an alert and returns false but
                            // leaves both flags as they were, so nothing is unlocked until the
                            // payment settles.
                            if (purchase.State == PurchaseState.PaymentPending)
                            {
                                await Application.Current.MainPage.DisplayAlert("購入済み", "この商品は購入済みです。", "OK");
                                result = false;
                            }
                            else
                            {
                                // Google Play expects completed purchases to be acknowledged. Only
                                // purchased, unacknowledged ones are sent, and a pending one never
                                // reaches this call because of the branch above.
                                if (!purchase.IsAcknowledged && purchase.State == PurchaseState.Purchased)
                                {
                                    await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                                }

                                // Maps the product id to the flags. removead sets both flags to
                                // Ts, while removeadcomplete sets the second flag to TsComplete.
                                // Any other id clears both flags but still returns true.
                                if (purchase.ProductId == "com.renmenex.meltaza.removead") //広告が非表示になります。
                                {
                                    meltaza.App.isPurchased = "Ts";
                                    meltaza.App.isPurchasedComplete = "Ts";
                                }
                                else if (purchase.ProductId == "com.renmenex.meltaza.removeadcomplete") //広告が非表示になり、プロモードが使えるようになります。
                                {
                                    meltaza.App.isPurchased = "Ts";
                                    meltaza.App.isPurchasedComplete = "TsComplete";
                                }
                                else //fallback
                                {
                                    meltaza.App.isPurchased = "";
                                    meltaza.App.isPurchasedComplete = "";
                                }
                                result = true;
                            }
                        }
                        else
                        {
                            // Non-Android platforms skip the pending check and acknowledgement and
                            // go straight to the same product mapping.
                            if (purchase.ProductId == "com.renmenex.meltaza.removead") //広告が非表示になります。
                            {
                                meltaza.App.isPurchased = "Ts";
                                meltaza.App.isPurchasedComplete = "Ts";
                            }
                            else if (purchase.ProductId == "com.renmenex.meltaza.removeadcomplete") //広告が非表示になり、プロモードが使えるようになります。
                            {
                                meltaza.App.isPurchased = "Ts";
                                meltaza.App.isPurchasedComplete = "TsComplete";
                            }
                            else //fallback
                            {
                                meltaza.App.isPurchased = "";
                                meltaza.App.isPurchasedComplete = "";
                            }
                            result = true;
                        }
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Plugin purchase errors and any other exception are handled alike: the exception
                // message is shown and both flags are cleared.
                await Application.Current.MainPage.DisplayAlert("エラー", purchaseEx.Message, "OK");
                meltaza.App.isPurchased = "";
                meltaza.App.isPurchasedComplete = "";
                result = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("エラー", ex.Message, "OK");
                meltaza.App.isPurchased = "";
                meltaza.App.isPurchasedComplete = "";
                result = false;
            }
            finally
            {
                // Runs after every path, including both catch blocks, so the billing connection is
                // released even when an alert or store call throws.
                await billing.DisconnectAsync();
            }
            return result;
        }

        /// <summary>
        /// Restores a previously bought subscription by reading the store's owned subscriptions,
        /// choosing one entry, and applying it with the same flag mapping and return rules as
        /// PurchaseProductAsync.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> RestorePurchasesAsync(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            bool result = false;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    await Application.Current.MainPage.DisplayAlert("エラー", "商品に接続できません。", "OK");
                    meltaza.App.isPurchased = "";
                    meltaza.App.isPurchasedComplete = "";
                    result = false;
                }
                else
                {
                    var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                    // An empty list means there is nothing to restore, so the else branch clears
                    // both flags and returns false.
                    if (purchases.Count() > 0)
                    {
                        // Copies the results into an array so entries can be compared by index
                        // during selection.
                        var purchaseArray = purchases.ToArray();

                        // Chooses index j of the entry to restore. j starts at 0. A removead entry
                        // always takes j, and a removeadcomplete entry takes j only when the entry
                        // at j is not removead. For [removeadcomplete, removead], j ends at 1. For
                        // [removead, removeadcomplete], j stays 0. If no entry matches either id,
                        // j stays 0.
                        int j = 0;
                        for (int i = 0; i < purchaseArray.Count(); i++)
                        {
                            var s = purchaseArray[i].ProductId;
                            if (s == "com.renmenex.meltaza.removead")
                            {
                                j = i;
                            }
                            else if (s == "com.renmenex.meltaza.removeadcomplete")
                            {
                                if (purchaseArray[j].ProductId != "com.renmenex.meltaza.removead")
                                {
                                    j = i;
                                }
                            }
                        }
                        // Entries that are Canceled, Deferred, Failed or Refunded clear both flags
                        // and return false. Any other state, such as Purchased or PaymentPending,
                        // goes on to the platform checks.
                        if (!(purchaseArray[j].State == PurchaseState.Canceled
                             || purchaseArray[j].State == PurchaseState.Deferred
                             || purchaseArray[j].State == PurchaseState.Failed
                             || purchaseArray[j].State == PurchaseState.Refunded))
                        {
                            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                // On Android, a pending entry only shows an alert and returns
                                // false, leaving the flags unchanged.
                                if (purchaseArray[j].State == PurchaseState.PaymentPending)
                                {
                                    await Application.Current.MainPage.DisplayAlert("購入済み", "この商品は別の端末により、購入済みです。", "OK");
                                    result = false;
                                }
                                else
                                {
                                    // Same acknowledgement rule as in PurchaseProductAsync,
                                    // applied to the chosen entry so a restored Android purchase
                                    // is also acknowledged.
                                    if (!purchaseArray[j].IsAcknowledged && purchaseArray[j].State == PurchaseState.Purchased)
                                    {
                                        await billing.AcknowledgePurchaseAsync(purchaseArray[j].PurchaseToken);
                                    }

                                    // removead gives Ts and Ts, while removeadcomplete gives Ts
                                    // and TsComplete. Any other id clears both flags yet still
                                    // returns true.
                                    if (purchaseArray[j].ProductId == "com.renmenex.meltaza.removead") //広告が非表示になります。
                                    {
                                        meltaza.App.isPurchased = "Ts";
                                        meltaza.App.isPurchasedComplete = "Ts";
                                    }
                                    else if (purchaseArray[j].ProductId == "com.renmenex.meltaza.removeadcomplete") //広告が非表示になり、プロモードが使えるようになります。
                                    {
                                        meltaza.App.isPurchased = "Ts";
                                        meltaza.App.isPurchasedComplete = "TsComplete";
                                    }
                                    else //fallback
                                    {
                                        meltaza.App.isPurchased = "";
                                        meltaza.App.isPurchasedComplete = "";
                                    }

                                    result = true;
                                }
                            }
                            else
                            {
                                // Non-Android platforms apply the mapping directly with no pending
                                // check or acknowledgement.
                                if (purchaseArray[j].ProductId == "com.renmenex.meltaza.removead") //広告が非表示になります。
                                {
                                    meltaza.App.isPurchased = "Ts";
                                    meltaza.App.isPurchasedComplete = "Ts";
                                }
                                else if (purchaseArray[j].ProductId == "com.renmenex.meltaza.removeadcomplete") //広告が非表示になり、プロモードが使えるようになります。
                                {
                                    meltaza.App.isPurchased = "Ts";
                                    meltaza.App.isPurchasedComplete = "TsComplete";
                                }
                                else //fallback
                                {
                                    meltaza.App.isPurchased = "";
                                    meltaza.App.isPurchasedComplete = "";
                                }

                                result = true;
                            }
                        }
                        else
                        {
                            meltaza.App.isPurchased = "";
                            meltaza.App.isPurchasedComplete = "";
                            result = false;
                        }
                    }
                    else
                    {
                        meltaza.App.isPurchased = "";
                        meltaza.App.isPurchasedComplete = "";
                        result = false;
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Same handling as the purchase flow: the plugin error message or general
                // exception message is shown and both flags are cleared.
                await Application.Current.MainPage.DisplayAlert("エラー", purchaseEx.Message, "OK");
                meltaza.App.isPurchased = "";
                meltaza.App.isPurchasedComplete = "";
                result = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("エラー", ex.Message, "OK");
                meltaza.App.isPurchased = "";
                meltaza.App.isPurchasedComplete = "";
                result = false;
            }
            finally
            {
                // Always releases the billing connection, whether restoring succeeded, found
                // nothing or threw.
                await billing.DisconnectAsync();
            }

            return result;
        }
    }
}
