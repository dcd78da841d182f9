/*
 * Callback signature taking an equipment slot, the item GameObject and whether it was attached.
 */
using UnityEngine;

public delegate void ProvisionedDelegate(EquipmentSlot equipmentSlot, GameObject equipmentItem, bool attached);
