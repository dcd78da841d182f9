/// <summary>
/// Shop action kinds in declaration order, from BuyBuildingItem at 0 to OpenGachaBox at 6.
/// </summary>
public enum ShopItemAction
{
	BuyBuildingItem,
	BuyItem,
	ClaimItemPack,
	BuyItemPack,
	BuyResources,
	BuyIAP,
	OpenGachaBox
}
