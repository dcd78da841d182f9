/*
 * Holds per-animation frame event data read from JSON with Newtonsoft.Json. An AnimationData has a
 * name, frame count, layer and a list of AnimationDataEvent entries, each tying a type to a frame.
 * Setting Name also caches its Animator hash, so callers can compare it against animator state
 * hashes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json;

namespace Jallatro.Animation
{
    public class AnimationData
    {
        private string m_name;
        private int m_hashName = 0;        // Serialized JSON Animation names will match mecanim animation names, so we can cache this
        public int TotalFrames;
        public int Layer = 0;
        public List<AnimationDataEvent> Events;

        public string Name
        {
            get { return m_name; }
            // Json.NET assigns Name through this setter, so HashName is filled after
            // CreateFromJSON; it stays 0 if Name is never set.
            set 
            { 
                m_name = value;
                m_hashName = Animator.StringToHash(m_name);
            }
        }

        public int HashName
        {
            get { return m_hashName; }
        }

        /// <summary>
        /// Builds a new list of every event whose Frame equals frame, in list order; the list is
        /// empty if none match. Events must be non-null here.
        /// </summary>
        public List<AnimationDataEvent> GetAnimationEvent(int frame)
        {
            List<AnimationDataEvent> animDataEvents = new List<AnimationDataEvent>();
            foreach (AnimationDataEvent animDataEvent in Events)
            {
                if (animDataEvent.Frame == frame)
                {
                    animDataEvents.Add(animDataEvent);
                }
            }
            return animDataEvents;
        }

        static public AnimationData CreateFromJSON(string json)
        {
            return JsonConvert.DeserializeObject<AnimationData>(json);
        }
    }

    public class AnimationDataEvent
    {
        public AnimationDataType Type;
        public int Frame;
    }
}
