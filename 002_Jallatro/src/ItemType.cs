/// <summary>
/// Item categories numbered 0 to 9 in declaration order, so Item is the default.
/// </summary>
public enum ItemType
{
	Item,
	RoadItem,
	GridItem,
	BuildingItem,
	ExperientialItem,
	UnitItem,
	EquipmentItem,
	WeaponItem,
	AmuletItem,
	RingItem,
	LevelFuseItem_Unit,
	LevelFuseItem_Equipment
}
