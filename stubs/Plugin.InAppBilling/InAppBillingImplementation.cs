// Stand-in for Plugin.InAppBilling's Android implementation, the store: it answers unpaid (no
// purchase, null) to every purchase, unless a test's own call to AnswerPaidForTests(true) makes it
// answer paid. Nothing in the app or the device host calls that hook.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public class InAppBillingImplementation
    {
        static volatile bool answerPaid;
        static readonly ConcurrentDictionary<string, InAppBillingPurchase> unconsumed = new ConcurrentDictionary<string, InAppBillingPurchase>();

        /// <summary>Test hook: true makes later purchases succeed, false (the start) makes them unpaid.</summary>
        public static void AnswerPaidForTests(bool paid) => answerPaid = paid;

        /// <summary>Purchases here finish without the store's activity, so no result is waited for.</summary>
        public static void HandleActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data) { }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>The store answers after its purchase screen, so never within the call.</summary>
        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            await Task.Yield();
            if (!answerPaid)
                return null;
            var purchase = new InAppBillingPurchase
            {
                ProductId = productId,
                PurchaseToken = Guid.NewGuid().ToString("N"),
                State = PurchaseState.Purchased
            };
            unconsumed[purchase.PurchaseToken] = purchase;
            return purchase;
        }

        /// <summary>Consumes a bought, not yet consumed purchase; anything else gives null.</summary>
        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken) =>
            Task.FromResult(unconsumed.TryGetValue(purchaseToken, out var purchase) && purchase.ProductId == productId
                && unconsumed.TryRemove(purchaseToken, out purchase) ? purchase : null);
    }
}
