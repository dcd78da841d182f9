/*
 * Serializes a city GameObject: base GameObject data first, then under key Objects an array with
 * one GameObjectSerializer per DraggableObjectBehaviour on it or its descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using UnityEngine;

namespace Jallatro.Serialization
{
    [Serializable]
    public class UserCitySerializer : GameObjectSerializer 
    {
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if(m_gameObject != null)
            {
	            // Put all the important props in a list and save it
	            var objects = m_gameObject.GetComponentsInChildren<DraggableObjectBehaviour>();
	            if (objects != null) 
	            {
	                var serializers = new List<GameObjectSerializer> ();
	                foreach (var currObj in objects)
	                {
	                    // Inactive descendants are skipped because GetComponentsInChildren runs
	                    // without includeInactive, and an object with several draggable components
	                    // is added once per component.
	                    var tmp = new GameObjectSerializer ();
	                    tmp.SetGameObject (currObj.gameObject);
	                    serializers.Add (tmp);
	                }

	                info.AddValue ("Objects", serializers.ToArray ());
	            }
            }
        }
    }
}
