/// <summary>
/// Four equipment slots: amulet, left ring, right ring and weapon.
/// </summary>
public enum EquipmentSlot
{
	Amulet,
	LeftRing,
	RightRing,
	Weapon
}
