/*
 * Tracks numeric game values by wrapping a getter delegate that is sampled once at creation and
 * again on every read. StatsMonitor keeps these monitors in one string-keyed dictionary that
 * survives scene loads. Callers add a monitor with AddMonitor, then later call GetMonitor with the
 * same type argument to refresh its current value and read Delta.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using Jallatro;

namespace Jallatro
{
    public class CommonPropsMonitor<T>
    {
        public delegate T CommonPropsMethod();
        
        public CommonPropsMethod executor;
        
        public T startValue;
        public T currentValue;

        public CommonPropsMonitor(CommonPropsMethod func)
        {
            executor = func;
            // The baseline is taken here, so the delegate must already be callable when the
            // monitor is built.
            startValue = executor();
        }

        //retrieves current value
        public CommonPropsMonitor<T> Get()
        {
            currentValue = executor();
            return this;
        }

        public int Delta
        {
            get
            {
                int t = 0;

                if (typeof(T) == typeof(int) || typeof(T) == typeof(float))
                {
                    // Both values go through double and Convert.ToInt32 rounds the difference to
                    // the nearest integer; for example start 10 and current 12.6 give 2.6, so
                    // Delta is 3. Any other T leaves Delta at 0.
                    t = Convert.ToInt32(Convert.ToDouble(currentValue) - Convert.ToDouble(startValue));

                }

                return t;

            }
        }

    }

    public class StatsMonitor : MonoBehaviourSingleton<StatsMonitor>
	{
        /// <summary>
        /// Values are stored as object, so the type argument given to GetMonitor must match the one
        /// used in AddMonitor or the cast throws.
        /// </summary>
        public Dictionary<string, object> statMonitors = new Dictionary<string, object>();

		void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
		}

		//takes a function to execute as the monitor value getter
        public void AddMonitor<T>(string key, CommonPropsMonitor<T>.CommonPropsMethod func)
		{
            CommonPropsMonitor<T> monitor = new CommonPropsMonitor<T>(func);
			

			// A duplicate key keeps the existing monitor and its original start value.
			if (!statMonitors.ContainsKey(key))
				statMonitors.Add(key, monitor);
			else
            	Debug.LogError("The key: " + key + " is already assigned to an active monitor");
		}

        public CommonPropsMonitor<T> GetMonitor<T>(string key)
        {
            CommonPropsMonitor<T> monitor= null;

            if (statMonitors.ContainsKey(key))
                monitor = (CommonPropsMonitor<T>)statMonitors[key];

            CommonPropsMonitor<T> returnVal = null;
            if (monitor != null)
                returnVal = monitor.Get();

            return returnVal;
        }

        public void RemoveMonitor(string key)
        {
            if (statMonitors.ContainsKey(key))  
                statMonitors.Remove(key);
        }
	}
}
