/*
 * Samples the frame rate about once a second using real time, so the time scale does not affect
 * it, and keeps every sample for min and average queries. Update adds up elapsed time and frames.
 * Once a second or more has built up, it stores the frames per second and starts a new window.
 * Reset clears all samples and restores the inspector defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FPSStatTracker : MonoBehaviour
{
    private const float UPDATE_INTERVAL = 1.0f;
    
    private float m_deltaTime;
    private float m_frameCount;
    private float m_lastUpdate;
    private float m_lastDeltaTime;
    private float m_lastFrameCount;
    
    public bool showCounter;
    public float fpsFloorThreshold = 20.0f;
    public List<float> m_updates = new List<float>();
    void Start()
    {
        m_lastUpdate = Time.realtimeSinceStartup;
    }
    
    void Update()
    {
        m_deltaTime += Time.realtimeSinceStartup - m_lastUpdate;
        m_frameCount++;
        m_lastUpdate = Time.realtimeSinceStartup;
        
        if (m_deltaTime >= UPDATE_INTERVAL)
        {
            m_lastDeltaTime = m_deltaTime;
            m_lastFrameCount = m_frameCount;
            
            // Average FPS is frames divided by elapsed time. For example, 60 frames over 1.02
            // seconds gives 1 / 0.017, about 58.8.
            float averageFPSTime = m_lastDeltaTime / m_lastFrameCount;
            float averageFPS = 1.0f / averageFPSTime;
            
            m_updates.Add(averageFPS);
            
            m_deltaTime = 0.0f;
            m_frameCount = 0.0f;
        }
    }

    public float GetMinFPS()
    {
        // The minimum starts at float.MaxValue so the first sample always replaces it; with no
        // samples the result is 0 rather than MaxValue.
        float result = float.MaxValue;
        if (m_updates.Count > 0)
        {
            foreach(float update in m_updates)
            {
                result = Mathf.Min(result, update);
            }
        }
        else
        {
            result = 0.0f;
        }
        return result;
    }

    public float GetAverageFPS()
    {
        float count = 0.0f;
        float result = 0.0f;

        if (m_updates.Count > 0)
        {
            foreach(float update in m_updates)
            {
                count += update;
            }
            // This is the mean of all stored samples, or 0 when there are none.
            result = count / m_updates.Count;
        }

        return result;
    }
    
    public void Reset()
    {
        m_deltaTime = 0.0f;
        m_frameCount = 0.0f;
        m_lastUpdate = Time.realtimeSinceStartup;
        m_lastDeltaTime = 0.0f;
        m_lastFrameCount = 0.0f;
        
        showCounter = false;
        fpsFloorThreshold = 20.0f;
        m_updates.Clear();
    }
}
