/*
 * Maps equipment slots to item types and builds rank-0 placeholder equipment for a unit. A slot
 * goes through GetEquipmentItemType to an ItemType, and ItemUtil.GetItemModelType then turns that
 * into the model class. GetDefaultEquipment creates that class by reflection for non-weapon slots.
 * Weapons go through GetDefaultWeapon instead, which names the weapon from the unit's configured
 * weapon type. All methods are static and keep no state.
 */
using System;
using UnityEngine;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
    public class EquipmentItemUtil
    {
        public static ItemType GetEquipmentItemType(EquipmentSlot equipmentSlot)
        {
            // Item is what an unmapped slot returns after the error is logged, so callers still
            // get a value instead of an exception.
            ItemType itemType = ItemType.Item;

            switch (equipmentSlot)
            {
                case EquipmentSlot.Weapon:
                    itemType = ItemType.WeaponItem;
                    break;

                case EquipmentSlot.Amulet:
                    itemType = ItemType.AmuletItem;
                    break;

                // Left and right rings fall through to one type, so the slot's side never changes
                // which model class GetEquipmentModelType yields.
                case EquipmentSlot.LeftRing:
                case EquipmentSlot.RightRing:
                    itemType = ItemType.RingItem;
                    break;

                default:
                    // If you get this error, a new EquipmentSlot type was added and you have to provide the corresponding item type here.
                    Debug.LogError("When new EquipmentSlot values are added you must add a case here.");
                    break;
            }

            return itemType;
        }

        public static System.Type GetEquipmentModelType(EquipmentSlot equipmentSlot)
        {
            ItemType itemType = EquipmentItemUtil.GetEquipmentItemType(equipmentSlot);
            // Chains two lookups: slot to ItemType here, then ItemType to model class in ItemUtil.
            // GetDefaultEquipment builds the result with Activator's parameterless overload, so
            // the class must have a no-argument constructor.
            return ItemUtil.GetItemModelType(itemType);
        }

        public static WeaponItemModel GetDefaultWeapon(string unitName)
        {
            WeaponItemModel model = new WeaponItemModel();
            model.rank = 0;

            WeaponType type = WeaponType.None;

            // Config is looked up by unit name. A null config and a configured WeaponType.None
            // both fall to Melee below, so an unconfigured unit gets "DefaultMeleeWeapon" plus a
            // warning.
            ItemConfig config = ItemUtil.GetItemConfig(unitName);
            if (config != null)
            {
                type = config.WeaponType;
            }

            if (type == WeaponType.None)
            {
                type = WeaponType.Melee;
                Debug.LogWarning("Unit does not have a WeaponType configured " + unitName);
            }

            // None is replaced above, so the default case is reached only by weapon types other
            // than Caster, Melee and Ranged; the model then keeps its name unset.
            switch (type)
            {
                case WeaponType.Caster:
                    model.name = "DefaultCasterWeapon";
                    break;

                case WeaponType.Melee:
                    model.name = "DefaultMeleeWeapon";
                    break;

                case WeaponType.Ranged:
                    model.name = "DefaultRangedWeapon";
                    break;

                default:
                    Debug.LogError("When new WeaponType values are added you must add a case here.");
                    break;
            }

            return model;
        }

        public static EquipmentItemModel GetDefaultEquipment(string unitName, EquipmentSlot equipmentSlot)
        {
            EquipmentItemModel model = null;

            // Only the weapon default depends on the unit's config; every other slot ignores
            // unitName.
            if (equipmentSlot == EquipmentSlot.Weapon)
            {
                model = EquipmentItemUtil.GetDefaultWeapon(unitName);
            }
            else
            {
                System.Type equipmentModelType = EquipmentItemUtil.GetEquipmentModelType(equipmentSlot);
                // Reflection creates whatever class the slot maps to, e.g. Amulet goes through
                // AmuletItem to its model type. The cast to the shared base lets rank and name be
                // set below.
                model = (EquipmentItemModel)Activator.CreateInstance(equipmentModelType);
                model.rank = 0;

                switch (equipmentSlot)
                {
                    case EquipmentSlot.Amulet:
                        model.name = "DefaultAmulet";
                        break;

                    case EquipmentSlot.LeftRing:
                    case EquipmentSlot.RightRing:
                        model.name = "DefaultRing";
                        break;

                    // Weapon never reaches this switch because it took the first branch.
                    default:
                        Debug.LogError("When new EquipmentSlot values are added you must add a case here.");
                        break;
                }
            }

            return model;
        }
    }
}
