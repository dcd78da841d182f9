/*
 * Holds a per-stat multiplier table for a buff building, filled from JSON through the
 * componentized-object loader, and a weapon-type filter that defaults to All. The pooling
 * interface is implemented explicitly and forwards to the base class methods with the same names.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using UnityEngine;
using Jallatro.Utils;
using Jallatro.Serialization;

public class BuffBuildingBehaviour : ComponentizedObjectBehaviour, IObjectPoolable {
    private Dictionary<ItemStat, float> m_statMultipliers;
    public Dictionary<ItemStat, float> StatMultipliers {
        get { return m_statMultipliers; }
    }

    public WeaponType UnitType = WeaponType.All;

    /// <summary>
    /// Only the "StatMultipliers" key is handled and other keys are ignored; a conversion result
    /// that is not a Dictionary&lt;ItemStat, float&gt; leaves the field null.
    /// </summary>
    public override void InitializeCollectionFromJSON(string key, System.Collections.IEnumerable value) {
        if (key.Equals("StatMultipliers")) {
            TypeConverter typeConverter = new EnumDictionaryTypeConverter<ItemStat, float>();
            if (typeConverter != null) {
                m_statMultipliers = typeConverter.ConvertFrom(value) as Dictionary<ItemStat, float>;
            }
        }
    }

    bool IObjectPoolable.ObjectPoolInitComplete() {
        return ObjectPoolInitComplete();
    }

    void IObjectPoolable.RequestObjectPoolInit() {
        RequestObjectPoolInit();
    }
}
