/*
 * Storage component whose per-type maximum and protected amounts are filled from JSON collections
 * and read by type.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Serialization;

public class StorageObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable {

    private Dictionary<string, int> m_maxAmounts = new Dictionary<string, int>();
    private Dictionary<string, int> m_protectedAmounts = new Dictionary<string, int>();

    public Dictionary<string, int> MaxAmounts
    {
        get { return m_maxAmounts; }
    }

    public Dictionary<string, int> ProtectedAmounts
    {
        get { return m_protectedAmounts; }
    }

    /// <summary>
    /// Each recognised key replaces its dictionary with the converted value, and other keys are
    /// ignored. If the conversion doesn't yield a Dictionary&lt;string, int&gt;, the field becomes
    /// null.
    /// </summary>
    public override void InitializeCollectionFromJSON(string key, IEnumerable value)
    {
        if (key.Equals("MaxAmounts"))
        {
            var keyValueConverter = new DictionaryTypeConverter<string, int>();
            if (keyValueConverter != null)
            {
                m_maxAmounts = keyValueConverter.ConvertFrom(value) as Dictionary<string, int>;
            }
        }

        if (key.Equals("ProtectedAmounts"))
        {
            var keyValueConverter = new DictionaryTypeConverter<string, int>();
            if (keyValueConverter != null)
            {
                m_protectedAmounts = keyValueConverter.ConvertFrom(value) as Dictionary<string, int>;
            }
        }
    }

    public int GetMaxAmount(string type)
    {
        // Types with no entry report a maximum of 0.
        return m_maxAmounts.ContainsKey(type) ? m_maxAmounts[type] : 0;
    }

	/// <summary>
	/// The pooling interface is implemented explicitly and forwards each call to the same-named
	/// inherited method.
	/// </summary>
	bool IObjectPoolable.ObjectPoolInitComplete() {
		return ObjectPoolInitComplete();
	}
	
	void IObjectPoolable.RequestObjectPoolInit() {
		RequestObjectPoolInit();
	}
}
