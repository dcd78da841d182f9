/*
 * Serializes a Transform component by adding its world position as x, y and z floats after the
 * base component data. Any other component contributes nothing, not even base data.
 */
using System;
using System.Runtime.Serialization;

using UnityEngine;

namespace Jallatro.Serialization
{
    [Serializable]
    public class TransformSerializer : ComponentSerializer
    {
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
			if(m_component is Transform)
			{
				base.GetObjectData(info, context);
	            // add custom data if inheriting
	            var transform = (m_component as Transform);
	            if(transform != null)
	            {
	                info.AddValue("x", transform.position.x);
	                info.AddValue("y", transform.position.y);
	                info.AddValue("z", transform.position.z);
	            }
			}
        }
    }
}
