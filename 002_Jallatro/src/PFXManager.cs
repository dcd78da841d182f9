/*
 * Supplies default effect lists by item type and pre-warms effect objects in the object pool once
 * per object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class PFXManager : MonoBehaviourSingleton<PFXManager>
{
    public List<PFXEntry> defaultUnitEffects;

    public List<PFXEntry> defaultWeaponEffects;

    private List<string> m_cachedPFX = new List<string>();

    /// <summary>
    /// Returns null for a null controller, an object with no item model, or any type other than
    /// unit or weapon.
    /// </summary>
    public List<PFXEntry> GetDefaultEffects(PFXController pfxController)
    {
        List<PFXEntry> entries = null;

        if (pfxController != null)
        {
            ItemModel itemModel = ItemUtil.GetItemModel(pfxController.gameObject, true);

            if (itemModel != null)
            {
                if (itemModel.type == ItemType.UnitItem)
                {
                    entries = defaultUnitEffects;
                }
                else if (itemModel.type == ItemType.WeaponItem)
                {
                    entries = defaultWeaponEffects;
                }
            }
        } 

        return entries;
    }

    /// <summary>
    /// The key joins instance ID and name with a colon, so the same object is pre-warmed with one
    /// pooled instance only once.
    /// </summary>
    public void Cache(GameObject pfx)
    {
        if (pfx == null)
        {
            return;
        }

        const string DELIM = ":";

        string instanceKey = pfx.GetInstanceID() + DELIM + pfx.name;

        if (!m_cachedPFX.Contains(instanceKey))
        {
            MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm(pfx, 1);

            m_cachedPFX.Add(instanceKey);
        }
    }
}
