/*
 * Describes one in-app purchase product by combining static config (rewards, prerequisites,
 * discount) with store data (title, price, currency). The store data arrives later through
 * UpdateProduct. needsProductData stays true until that store data has been applied.
 */
namespace Jallatro.Data.Entry {
    public class IAPEntry {
        public string name { get; private set; }
        public Jallatro.Constants.IAPType type { get; private set; }
        public string analyticsType { get; private set; }
        public bool isSuggested { get; private set; }
        public string productId { get; private set; }
        public float discount { get; private set; }
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> prereqs { get; private set; }
        public System.Collections.Generic.Dictionary<string, object> rewards { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public string price { get; private set; }
        public string currencyCode { get; private set; }
        public bool needsProductData { get; private set; }

        /// <summary>
        /// needsProductData is set after UpdateConfig, so it is true even when the config was
        /// rejected.
        /// </summary>
        public IAPEntry(Jallatro.Data.Config.IAPConfig config, string bundleId) {
            this.UpdateConfig(config, bundleId);
            this.needsProductData = true;
        }

        /// <summary>
        /// Invalid input only logs a warning, which leaves every config-derived property at its
        /// default.
        /// </summary>
        private void UpdateConfig(Jallatro.Data.Config.IAPConfig config, string bundleId) {
            if (config == null || string.IsNullOrEmpty(bundleId)) {
                UnityEngine.Debug.LogWarning("IAPEntry.UpdateConfig: config and/or bundle id is null or empty.");
                return;
            }

            this.name = config.name;
            this.type = config.type;
            this.analyticsType = config.analyticsType;
            this.isSuggested = config.isSuggested;
            this.discount = config.discount;
            this.prereqs = config.prereqs;
            this.rewards = config.rewards;

            // The product id is always built from the Android id; for example, bundle "a.b" with
            // id "gems" gives "a.b.gems".
            this.productId = bundleId + "." + config.androidProductId;
        }

        /// <summary>
        /// Copies the store listing fields and clears needsProductData; a null product leaves the
        /// flag set.
        /// </summary>
        public void UpdateProduct(IAPProduct product) {
            if (product == null) {
                UnityEngine.Debug.LogWarning("IAPEntry.UpdateProduct: product is null or empty.");
                return;
            }

            this.title = product.title;
            this.description = product.description;
            this.price = product.price;
            this.currencyCode = product.currencyCode;
            this.needsProductData = false;
        }

        /// <summary>
        /// Reads the "Premium" amount from the rewards' resource map and falls back to 0 when the
        /// map is null or has no such key.
        /// </summary>
        public int GetHardCurrencyChange() {
            int currency = 0;
            System.Collections.Generic.Dictionary<string, int> resources = Jallatro.Helpers.RewardHelper.instance.GetResourcesReward(rewards);
            if (resources != null) {
                resources.TryGetValue("Premium", out currency);
            }
            return currency;
        }
    }
}
