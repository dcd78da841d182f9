/*
 * Plain data holder pairing an IAPEntry with its result callback and context strings.
 */
namespace Jallatro.Data.Entry {
    public class PendingPurchaseEntry {
        public IAPEntry entry;
        public IAPManager.PurchaseResultDelegate purchaseCallback;
        public string context;
        public string vc;
        public string pd;
    }
}
