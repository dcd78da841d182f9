using UnityEngine;

using Jallatro.Data;
using Jallatro.Data.Transactions;
using Jallatro.Utils;

public class SettingsManager 
{
	// Instance
	private static readonly SettingsManager m_instance;

	/// <summary>
	/// The singleton instance for the SettingsManager
	/// </summary>
	public static SettingsManager GetInstance() 
	{
		return m_instance;
	}

	static SettingsManager() {
		m_instance = new SettingsManager();
	}

	private SettingsManager() 
	{
	}
}
