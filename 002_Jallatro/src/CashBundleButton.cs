/*
 * The HUD button of an active cash bundle: the shop item that sells the bundle, shown as the
 * attack dialog shows its bundle buttons (no shimmer, no yellow dot), so a tap goes through the
 * shop's purchase flow. A bundle that no shop item sells gets no button.
 */
using Jallatro.Data.Config;
using Jallatro.Helpers;

public class CashBundleButton : ShopGridItem
{
	public void Populate(IAPConfig bundleConfig)
	{
		ShopItemConfig shopItemConfig = ShopHelper.instance.GetShopItemConfigFromIAPConfig(bundleConfig);

		if (shopItemConfig == null)
		{
			Destroy(gameObject);
			return;
		}

		preventShimmer = true;
		preventYellowDot = true;
		Populate(shopItemConfig);
	}
}
