/*
 * Wraps Localization lookups: missing keys are marked with angle brackets and {{name}}
 * placeholders are filled in. The prefixed, item and resource helpers only build keys by
 * prefixing.
 */
using Jallatro.Utils;
using UnityEngine;
using Jallatro.Constants;
using System.Collections.Generic;

namespace Jallatro.Helpers
{
	public class LocalizationHelper
	{
		private static readonly LocalizationHelper m_instance = new LocalizationHelper();
		public static LocalizationHelper Instance
		{
			get
			{
				return m_instance;
			}
		}

		public string GetText(string key, Dictionary<string, string> replacements = null)
		{
			string text = Localization.Get(key);
			bool exists = Localization.Exists(key);
			if (!exists)
			{
				// Marks a missing key so it stands out; the replacements still run on the marked
				// text.
				text = "<" + text + ">";
			}

			if (!string.IsNullOrEmpty(text) && replacements != null)
			{
				foreach (KeyValuePair<string, string> pair in replacements)
				{
					// With the replacement slots=5, "Add {{slots}} slots" becomes "Add 5 slots";
					// every occurrence of the placeholder is replaced.
					string formattedKey = "{{" + pair.Key + "}}";
					text = text.Replace(formattedKey, pair.Value);
				}
			}

			return text;
		}

		public bool HasText(string key)
		{
			bool exists = Localization.Exists(key);
			return exists;
		}

		public bool HasPrefixedText(string key, string prefix)
		{
			return HasText(prefix + key);
		}

		public string GetPrefixedText(string key, string prefix, Dictionary<string, string> replacements = null)
		{
			return GetText(prefix + key, replacements);
		}

		public string GetItemText(string itemName, string prefix)
		{
			// Item names pass through StripItemLevel before prefixing, so the lookup key is the
			// prefix plus the stripped name.
			string localizedName = GetPrefixedText(itemName.StripItemLevel(), prefix);
			return localizedName;
		}

		public string GetItemName(string itemName)
		{
			return GetItemText(itemName, "ItemName_");
		}

		public string GetResourceName(string resourceType)
		{
			return GetPrefixedText(resourceType, "ResourceName_");
		}
	}
}
