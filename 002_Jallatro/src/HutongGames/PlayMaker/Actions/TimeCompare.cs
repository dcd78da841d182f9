/*
 * Reads one chosen clock each time it runs and compares it with a float. It sets exactly one of
 * three bool stores and fires the matching event. DoCompare clears all stores, refreshes the
 * private time value, then tests near-equality before less-than and greater-than. With everyFrame
 * the comparison repeats in OnUpdate.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	[Tooltip("Sends Events based on comparing float to Time.")]
	public class TimeCompare : FsmStateAction {

		public enum TimeInfo {
			DeltaTime,
			TimeScale,
			SmoothDeltaTime,
			TimeInCurrentState,
			TimeSinceStartup,
			TimeSinceLevelLoad,
			RealTimeSinceStartup,
			RealTimeInCurrentState,
		}

		/// <summary>
		/// Holds the clock value just read; Reset creates it, and DoGetTimeInfo overwrites it
		/// before every comparison.
		/// </summary>
		private FsmFloat m_time;
		public TimeInfo getInfo;

		[Tooltip("Float to compare.")]
		[RequiredField]
		public FsmFloat comparedFloat;

		[Tooltip("Tolerance for the Equal test (almost equal).")]
		[RequiredField]
		public FsmFloat tolerance;
		
		[Tooltip("Event sent if Float 1 equals Float 2 (within Tolerance)")]
		public FsmEvent equal;
		
		[Tooltip("Event sent if Float 1 is less than Float 2")]
		public FsmEvent lessThan;
		
		[Tooltip("Event sent if Float 1 is greater than Float 2")]
		public FsmEvent greaterThan;
			
		public FsmBool equalBoolStore;
		public FsmBool lessBoolStore;
		public FsmBool greaterBoolStore;
		
		[Tooltip("Repeat every frame. Useful if the variables are changing and you're waiting for a particular result.")]
		public bool everyFrame;
		
		public override void Reset(){
			getInfo = TimeInfo.TimeSinceLevelLoad;
			comparedFloat = 0f;
			m_time = 0f;
			tolerance = 0f;

			equal = null;
			lessThan = null;
			greaterThan = null;
			
			equalBoolStore = null;
			lessBoolStore = null;
			greaterBoolStore = null;
			
			everyFrame = false;
		}
		
		public override void OnEnter(){
			DoCompare();
			
			if (!everyFrame)	Finish();	
		}
		
		public override void OnUpdate()	{
			DoCompare();
		}
		
		void DoCompare() {
			equalBoolStore.Value = false;
			lessBoolStore.Value = false;
			greaterBoolStore.Value = false;

			DoGetTimeInfo();

			// Equality is tested first. With time 5.02, compared float 5 and tolerance 0.05, the
			// difference 0.02 fires equal rather than greaterThan. A zero tolerance needs an exact
			// match.
			if( Mathf.Abs(m_time.Value - comparedFloat.Value) <= tolerance.Value ){
				equalBoolStore.Value = true;
				Fsm.Event(equal);
				return;
			}

			if( m_time.Value < comparedFloat.Value ){
				lessBoolStore.Value = true;
				Fsm.Event(lessThan);
				return;
			}

			// If either value is NaN, no test passes, so all stores stay false and no event is
			// sent.
			if( m_time.Value > comparedFloat.Value ){
				greaterBoolStore.Value = true;
				Fsm.Event(greaterThan);
			}
		}

		void DoGetTimeInfo() {
			switch (getInfo) {
				
			case TimeInfo.DeltaTime:
				m_time.Value = Time.deltaTime;
				break;
				
			case TimeInfo.TimeScale:
				m_time.Value = Time.timeScale;
				break;
				
			case TimeInfo.SmoothDeltaTime:
				m_time.Value = Time.smoothDeltaTime;
				break;
				
			case TimeInfo.TimeInCurrentState:
				m_time.Value = State.StateTime;
				break;
				
			case TimeInfo.TimeSinceStartup:
				m_time.Value = Time.time;
				break;
				
			case TimeInfo.TimeSinceLevelLoad:
				m_time.Value = Time.timeSinceLevelLoad;
				break;
				
			case TimeInfo.RealTimeSinceStartup:
				m_time.Value = FsmTime.RealtimeSinceStartup;
				break;

			case TimeInfo.RealTimeInCurrentState:
				// Unscaled seconds since this state was entered: the realtime clock minus the
				// state's real start time.
				m_time.Value = FsmTime.RealtimeSinceStartup - State.RealStartTime;
				break;
				
			default:
				m_time.Value = 0;
				break;
			}
		}
	}
}
