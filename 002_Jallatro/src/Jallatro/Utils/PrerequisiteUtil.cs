/*
 * Reads fields out of prerequisite entries. Each entry is a string-keyed dictionary with a "type"
 * tag plus value slots such as "bool", "int", "string", "date", "list" and two metadata names.
 * GetPrerequisite picks an entry by its tag. Each getter pulls one slot through DictionaryUtil and
 * casts the result to the expected type.
 */
using UnityEngine;
using Jallatro.Data.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Jallatro.Utils
{
    public class PrerequisiteUtil
    {
        /// <summary>
        /// Returns the first entry whose type equals the requested one and ignores later
        /// duplicates. A null list or no match gives null.
        /// </summary>
        public static Dictionary<string, object> GetPrerequisite(List<Dictionary<string, object>> prereqs, string type)
        {
            Dictionary<string, object> prereq = null;
            if (prereqs != null)
            {
                foreach (Dictionary<string, object> p in prereqs)
                {
                    string checkType = GetPrerequisiteType(p);
                    if (checkType == type)
                    {
                        prereq = p;
                        break;
                    }
                }
            }

            return prereq;
        }

        public static string GetPrerequisiteType(Dictionary<string, object> prereq)
        {
            return (string)DictionaryUtil.GetDictionaryValue(prereq, "type", DictionaryUtil.ValueType.STRING);
        }

        public static bool GetPrerequisiteBool(Dictionary<string, object> prereq)
        {
            return (bool)DictionaryUtil.GetDictionaryValue(prereq, "bool", DictionaryUtil.ValueType.BOOL);
        }

        public static int GetPrerequisiteInt(Dictionary<string, object> prereq)
        {
            return (int)DictionaryUtil.GetDictionaryValue(prereq, "int", DictionaryUtil.ValueType.INT);
        }

        public static string GetPrerequisiteString(Dictionary<string, object> prereq)
        {
            return (string)DictionaryUtil.GetDictionaryValue(prereq, "string", DictionaryUtil.ValueType.STRING);
        }

        public static int GetPrerequisiteDate(Dictionary<string, object> prereq)
        {
            // The date slot is read with DictionaryUtil's DATE conversion and returned as an int.
            return (int)DictionaryUtil.GetDictionaryValue(prereq, "date", DictionaryUtil.ValueType.DATE);
        }

        public static string GetPrerequisiteMetadataTimer(Dictionary<string, object> prereq)
        {
            return (string)DictionaryUtil.GetDictionaryValue(prereq, "metadataTimer", DictionaryUtil.ValueType.STRING);
        }

        public static string GetPrerequisiteMetadataFlag(Dictionary<string, object> prereq)
        {
            return (string)DictionaryUtil.GetDictionaryValue(prereq, "metadataFlag", DictionaryUtil.ValueType.STRING);
        }

        public static List<T> GetPrerequisiteList<T>(Dictionary<string, object> prereq)
        {
            List<T> list = null;
            object listObject = DictionaryUtil.GetDictionaryValue(prereq, "list", DictionaryUtil.ValueType.OBJECT);
            if (listObject != null)
            {
                // Serializing the loose object back to JSON and deserializing it as List<T> turns
                // whatever shape the lookup produced into typed elements. For example, a list of
                // boxed numbers becomes List<int>. When the lookup returns null the result is
                // null, not an empty list.
                list = JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(listObject));
            }

            return list;
        }
    }
}
