using System;
using System.Collections.Generic;

namespace Jallatro.Utils
{
	/// <summary>
	/// Contains utility functions for parsing Call To Action (CTA) data structure.
	///	
	/// CTA value object is parsed from CTAModel as compatible Dictionary<string, object>.
	/// 
	/// Data structure:
	///	type {string} pvp | quest | expedition | event | shop
	///	select {string} screen specifier: build | war | mission | shop | etc...
	///	locKey {string} 
	/// </summary>
	public class CTAUtil
	{
        public CTAUtil()
        {

        }

        public static string GetCTAType(Dictionary<string, object> cta)
        {
            return (string)DictionaryUtil.GetDictionaryValue(cta, "type", DictionaryUtil.ValueType.STRING);
        }

        public static string GetCTASelect(Dictionary<string, object> cta)
        {
            return (string)DictionaryUtil.GetDictionaryValue(cta, "select", DictionaryUtil.ValueType.STRING);
        }

        public static string GetCTALocKey(Dictionary<string, object> cta)
        {
            return (string)DictionaryUtil.GetDictionaryValue(cta, "locKey", DictionaryUtil.ValueType.STRING);
        }
    }
}
