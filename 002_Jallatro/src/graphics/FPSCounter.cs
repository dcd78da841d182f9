using UnityEngine;

namespace graphics {
	public class FPSCounter : MonoBehaviour {
		
		const float UPDATE_INTERVAL = 0.25f;
		
		float m_deltaTime = 0.0f;
		float m_frameCount = 0.0f;
		float m_lastUpdate = 0.0f;
		float m_lastDeltaTime = 0.0f;
		float m_lastFrameCount = 0.0f;
		
		// Use this for initialization
		void Start () {
			m_lastUpdate = Time.realtimeSinceStartup;
		}
		
		// Update is called once per frame
		void Update () {
			// Update the intervals.
			m_deltaTime += Time.realtimeSinceStartup - m_lastUpdate;
			m_frameCount += 1;
			m_lastUpdate = Time.realtimeSinceStartup;
			
			if(m_deltaTime >= UPDATE_INTERVAL){
				// only save every so often.
				m_lastDeltaTime 	= m_deltaTime;
				m_lastFrameCount 	= m_frameCount;
				m_deltaTime 		= 0.0f;
				m_frameCount 		= 0.0f;
			}
		}
		
		void OnGUI() {
			// set styles based on window dimensions.
			int w = Screen.width, h = Screen.height;
			// Get the milliseconds per frame. 
			if(m_lastFrameCount == 0.0f) return;
			float deltaTime = m_lastDeltaTime/m_lastFrameCount;
			float msec = deltaTime * 1000.0f;
			float fps = 1.0f / deltaTime;
			
			GUIStyle style = new GUIStyle();
			
			Rect rect = new Rect(0, 0, w, h * 2 / 100);
			style.alignment = TextAnchor.UpperLeft;
			style.fontSize = h * 2 / 100;
			if(fps < 30){
				style.normal.textColor = new Color (0.5f, 0.0f, 0.0f, 1.0f);
			} else {
				style.normal.textColor = new Color (0.0f, 0.0f, 0.5f, 1.0f);
			}
			string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
			GUI.Label(rect, text, style);
		} 
	}
}
