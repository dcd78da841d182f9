/*
 * Shows short floating text messages over game objects. Callers queue a WorldTextEntry with
 * AddMessage, and Update takes one entry per frame. When the same target already got a message
 * within the last 0.15 seconds, the next one is delayed 0.2 seconds so the two don't appear at the
 * same moment. Each message is a pooled "gui/WorldText" object placed under the UI billboard
 * panel, initialised from the entry and set to follow its target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Utils;

namespace Jallatro
{

    // world text entry holds all text options to create a message
    public class WorldTextEntry
    {
        public string message;    // default text
        public Color color;       // default color
        public GameObject target; // attach the message to this object
        public bool follow;       // if true: pin message to target position    
        /// <summary>
        /// The readonly fields can only be set through the constructors; message, color, target and
        /// follow are filled in afterwards by the caller.
        /// </summary>
        public readonly Vector3 offset;
        public readonly float scale;

        public readonly float ttl;      // message time to live in secs
        public readonly float bounceMagnitude;       // effect intensity

        /// <summary>
        /// Defaults: no offset, scale 1, a one second lifetime and a bounce magnitude of 1.5.
        /// </summary>
        public WorldTextEntry()
        {
            offset = Vector3.zero;
            scale = 1.0f;
            ttl = 1.0f; // default duration if not set
            bounceMagnitude = 1.5f; // default bounce magnitude
        }

        public WorldTextEntry(Vector3 offset, float scale, float ttl = 1.0f, float bounceMagnitude = 1.5f)
        {
            this.offset = offset;
            this.scale = scale;
            this.ttl = ttl;
            this.bounceMagnitude = bounceMagnitude;
        }
    }

    public class WorldTextManager : MonoBehaviourSingleton<WorldTextManager>
    {
        readonly Queue<WorldTextEntry> m_textQueue = new Queue<WorldTextEntry>();
        /// <summary>
        /// Targets that showed a message within the last 0.15 seconds; RateLimit removes each one
        /// after that delay.
        /// </summary>
        List<GameObject> m_recentTaggedObjects = new List<GameObject>();

        // process text queue
        void Update()
        {
            // Only one entry is handled per frame, so a burst of queued messages is spread over
            // consecutive frames. Entries with a null or destroyed target are dropped.
            if (m_textQueue.Count > 0)
            {
                WorldTextEntry entry = m_textQueue.Dequeue();
                if (entry.target != null)
                {
                    if (m_recentTaggedObjects.Contains(entry.target))
                    {
                        // Removing the target here means a third message for it in the same window
                        // is shown at once instead of being delayed.
                        m_recentTaggedObjects.Remove(entry.target);
                        StartCoroutine(ProcessEntry(entry));
                    }
                    else
                    {
                        AttachText(entry);
                        m_recentTaggedObjects.Add(entry.target);
                        StartCoroutine(RateLimit(entry.target));
                    }
                }
            }
        }

        public void AddMessage(WorldTextEntry entry)
        {
            m_textQueue.Enqueue(entry);
        }

        IEnumerator ProcessEntry(WorldTextEntry entry)
        {
            yield return new WaitForSeconds(0.2f);
            AttachText(entry);
        }

        IEnumerator RateLimit(GameObject go)
        {
            yield return new WaitForSeconds(0.15f);
            m_recentTaggedObjects.Remove(go);
        }

        // create text and attach follow script 
        void AttachText(WorldTextEntry entry)
        {
            if (entry.target != null)  
            {
                // The target is checked again here because after the 0.2 second delay in
                // ProcessEntry it may have been destroyed.
                GameObject go = ObjectPoolManager.instance.Get("gui/WorldText");
                
                GameObject parent = null;
                // Without a UIManager the text is attached with a null parent.
                if (UIManager.instance)
                {
                    parent = UIManager.instance.billboardPanel;
                }

                UIUtil.AttachChild(parent, go, false);                             
                // Init runs before the text and color are written and before Follow is called.
                go.GetComponent<WorldText>().Init(entry);

                Text t = go.GetComponentInChildren<Text>();
                t.text = entry.message; t.color = entry.color;
                go.GetComponent<WorldText>().Follow(entry.target);
            }
        }
    }
}
