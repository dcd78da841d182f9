/*
 * Measures the time between StartProfile and StopProfile for the same id and logs the difference,
 * from a singleton that survives scene loads. Each id can have only one running sample at a time.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeProfiler : MonoBehaviourSingleton<TimeProfiler>
{
    public class ProfileSample
    {
        public string uniqueId;
        public float startTime;
        public float finishTime;

        public void Log()
        {
            Debug.Log("Profile: " + uniqueId + " " + (finishTime - startTime));
        }
    }

    private Dictionary<string, ProfileSample> m_samples = new Dictionary<string, ProfileSample>();

    private void Awake()
    {
        GameObject.DontDestroyOnLoad(gameObject);
    }

    public void StartProfile(string uniqueId)
    {
        if (!m_samples.ContainsKey(uniqueId))
        {
            // Times come from Time.fixedTime, which only advances with fixed physics steps. An
            // interval shorter than one step can therefore log 0.
            m_samples[uniqueId] = new ProfileSample() { uniqueId = uniqueId, startTime = Time.fixedTime };
        }
        else
        {
            // Starting an id that is already running throws. StopProfile removes the sample, so
            // the id can be started again afterwards.
            throw new UnityException("Profile " + uniqueId + " already running");
        }
    }

    public void StopProfile(string uniqueId)
    {
        if (m_samples.ContainsKey(uniqueId))
        {
            var sample = m_samples[uniqueId];
            sample.finishTime = Time.fixedTime;
            sample.Log();

            m_samples.Remove(uniqueId);
        }
        else
        {
            // Stopping an id that was never started, or was already stopped, throws.
            throw new UnityException("Stopped profile " + uniqueId + " that wasnt finished. ");
        }
    }
}
