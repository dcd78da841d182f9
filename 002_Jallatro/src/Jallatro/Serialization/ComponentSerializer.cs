using System;
using System.Runtime.Serialization;
using UnityEngine;
using Jallatro;
using Jallatro.Utils;

namespace Jallatro.Serialization
{
	[Serializable()]
	public class ComponentSerializer : SerializerBase
	{
        // PROPERTIES ============================================
        protected Component m_component;


        // HELPERS ============================================
        // removes namespace (i.e. passes "PlayMakerFSM" instead of "UnityEngine.PlayMakerFSM")
        public static string SanitizeTypeName(string typeName) {
            return typeName.Replace("UnityEngine.", string.Empty);
        }

        // converts type name to serializer name (i.e. the typeName "Animator" converts to "AnimatorSerializer")
        // returns null if serializer class does not exist
        public static System.Type GetSerializerType(string typeName)
        {
            string serializerName = "Jallatro.Serialization." + SanitizeTypeName(typeName) + "Serializer";
            return System.Type.GetType(serializerName);
        }


        // INIT ============================================
        // set component
        public void SetComponent(Component comp) {
            m_component = comp;
        }


        // SERIALIZE ============================================
        // overriden in derived classes  
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (m_component != null) {
                info.AddValue("Name", SanitizeTypeName(m_component.GetType().ToString()));
            }
        }
	}
}
