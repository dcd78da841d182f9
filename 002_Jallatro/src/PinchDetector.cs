/*
 * Turns a two-finger pinch or the mouse scroll wheel into zoom calls to PinchEventCallback. A
 * growing distance or a positive scroll means zoom in, and a shrinking distance or a negative
 * scroll means zoom out.
 */
using UnityEngine;

public class PinchDetector : MonoBehaviour
{
	public delegate void PinchDelegate(bool pinchIn);
	public PinchDelegate PinchEventCallback;
	
	
	// Update is called once per frame
	void Update () 
	{
		if(Input.touchCount == 2)
		{
			if(Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				if(Input.GetTouch(1).phase == TouchPhase.Moved)
				{
					Vector2 newDist = Input.GetTouch(0).position - Input.GetTouch(1).position;

					// The previous positions come from subtracting each touch's deltaPosition.
					// Example: fingers 100 apart now and 80 before give a delta of +20, which
					// zooms in.
					Vector2 prevDist = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
					
					float delta = newDist.magnitude - prevDist.magnitude;
					
					if(delta < 0)
					{
						Zoom (false);
					}
					else if(delta >0)
					{
						Zoom(true);	
					}
				}
			}
		}
		
		// The scroll wheel is checked even after a pinch, so both can fire in the same frame.
		float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
		
		if(scrollDelta < 0)
		{
			Zoom (false);
		}
		else if(scrollDelta >0)
		{
			Zoom(true);	
		}
	}
	void Zoom(bool zoomIn)
	{
		if(PinchEventCallback != null)
			PinchEventCallback(zoomIn);	
	}
}
