/*
 * Attaches equipment models to a unit through its AttachedEquipment component and reports each
 * attachment to subscribers of the static ProvisioningCallback. AttachEquipment walks every
 * equipment slot and calls Attach for each model found. AttachGenericWeapon builds a bare weapon
 * model and calls Attach. Attach also links the component to the unit's UnitStats.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Provision {
  public static ProvisionedDelegate ProvisioningCallback;

  public static GameObject Attach(GameObject unitItem, EquipmentSlot equipmentSlot, Jallatro.Data.Models.EquipmentItemModel equipmentModel, GameObject callbackContext = null) {

    GameObject equippedItem = null;

    // need to attach to some context, so use the unitItem if none is present
    if (callbackContext == null) {
      callbackContext = unitItem;
    }

    // With a missing unit or model nothing is attached and null is returned.
    if (unitItem && equipmentModel != null) {
      AttachedEquipment attachedEquipment = Jallatro.Utils.GameObjectUtil.GetComponent<AttachedEquipment> (unitItem, true);

      if (attachedEquipment) {
        // Each attach result goes only to callback subscribers whose target is a Component on the
        // callbackContext object, so listeners on other objects do not hear this unit's equipment.
        // Static handlers and non-component targets are skipped, and nothing fires if the item is
        // null or no one subscribed.
        equippedItem = attachedEquipment.Attach (equipmentSlot, equipmentModel, delegate (EquipmentSlot equippedSlot, GameObject equippedItem_, bool attached) {
          if (equippedItem_ && ProvisioningCallback != null && callbackContext) {
            foreach (System.Delegate del in ProvisioningCallback.GetInvocationList()) {
              Component targetComponent = del.Target as Component;
              if (targetComponent && targetComponent.gameObject && targetComponent.gameObject.GetInstanceID () == callbackContext.GetInstanceID()) {
                del.DynamicInvoke (equippedSlot, equippedItem_, attached);
              }
            }
          }
        });

        UnitStats unitStats = unitItem.GetComponent<UnitStats> ();
        if (unitStats) {
          unitStats.attachedEquipment = attachedEquipment;
        }
      }
    }

    return equippedItem;
  }

  public static GameObject AttachGenericWeapon(GameObject unitItem, string weaponName, GameObject callbackContext = null) {
	Jallatro.Data.Models.WeaponItemModel weaponModel = new Jallatro.Data.Models.WeaponItemModel ();
    weaponModel.name = weaponName;
    weaponModel.rank = 0;
    return Attach(unitItem, EquipmentSlot.Weapon, weaponModel, callbackContext);
  }

  public static Dictionary<EquipmentSlot, GameObject> AttachEquipment(GameObject unitItem, Jallatro.Data.Models.ItemModelList optionalList = null, GameObject callbackContext = null) {
    Dictionary<EquipmentSlot, GameObject> equippedItems = new Dictionary<EquipmentSlot, UnityEngine.GameObject>();

	Jallatro.Data.Models.UnitItemModel unitModel = Jallatro.Utils.ItemUtil.GetItemModel(unitItem) as Jallatro.Data.Models.UnitItemModel;
    if (unitModel != null) {
      // Slots with no equipment, or where Attach returns null, are left out of the dictionary.
      foreach (EquipmentSlot slot in Jallatro.Utils.EnumUtil.GetValues<EquipmentSlot>()) {
		Jallatro.Data.Models.EquipmentItemModel equipmentModel = Jallatro.Helpers.ItemHelper.instance.GetEquipment (unitModel, slot, optionalList);
        if (equipmentModel != null) {
          GameObject equippedItem = Attach (unitItem, slot, equipmentModel, callbackContext);
          if (equippedItem) {
            equippedItems [slot] = equippedItem;
          }
        }
      }
    }



    return equippedItems;
  }
}
