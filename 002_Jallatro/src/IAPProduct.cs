/*
 * A store's product record as the game keeps it: id, title, description, the price as the store
 * formats it, and the currency code. Built from the billing SDK's product details.
 */
public class IAPProduct
{
	public string productId;
	public string title;
	public string description;
	public string price;
	public string currencyCode;

	public IAPProduct(GoogleSkuInfo skuInfo)
	{
		productId = skuInfo.productId;
		title = skuInfo.title;
		description = skuInfo.description;
		price = skuInfo.price;
		currencyCode = skuInfo.priceCurrencyCode;
	}
}
