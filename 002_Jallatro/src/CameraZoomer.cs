using UnityEngine;
using Jallatro.Utils;

public class CameraZoomer : MonoBehaviour 
{
	public Camera CameraToZoom; 	// The camera component to apply the zoom change to; if null, the camera with the Tag 'MainCamera' will be used
	public float ZoomDelta = 5f;
	public float MinY = 25f;
	public float MaxY = 100f;
	public float OutlineScaleFactor;

    // Private
	private float m_startingYPosition;
	private float m_currentZoomPercentage;
	private float m_changeDelta; // The amount in which the camera will flag to change by; resets every frame
	private float m_timeLastZoomed;

    // Public Stretch Parameters
    public bool StretchBounds = true;
	public float StretchTweenTimeout = 0.1f;
	public float StretchMinYDistance = 5f;
	public float StretchMaxYDistance = 20f;

	public float OutlineSize = 0.0008f;

    // Accessors
    public float CurrentZoomPercentage
    {
        get
        {
            return m_currentZoomPercentage;
        }
    }

	void Start()
	{
		PinchDetector pinchDetector = GameObjectUtil.GetComponent<PinchDetector>(gameObject);
		if (pinchDetector != null)
		{
			pinchDetector.PinchEventCallback = OnZoomChange;
		}	

		if (CameraToZoom == null)
		{
			CameraToZoom = CameraUtil.GetMainCamera();
		}

		m_startingYPosition = CameraToZoom.transform.position.y;
	}

	void Update()
	{
		m_timeLastZoomed += Time.deltaTime;

		ChangeCamera();
	}


	private void OnZoomChange(bool zoomIn)
	{
		//This is not a binary zoom that jumps from one ratio to another in one step; so we need to do the calculations every update to find out how much zoom has occured in the pinch gesture, and then apply it to the camera; 
		// this will take away the need to have two zoom responses (i.e. if you PinchIn and zoom in past the zoom limit, then when you reverse your pinch direction, you will move away to where you should be)
		m_changeDelta = (zoomIn) ? -ZoomDelta : ZoomDelta;
		m_timeLastZoomed = 0;
	}

	private void ChangeCamera()
	{
		bool bChanged = false;
		bool bOutOfBounds = false;
		
		// Tween to within bounds if we stretch
		if (StretchBounds && m_timeLastZoomed > StretchTweenTimeout)
		{
			float zoomPosition = CameraToZoom.transform.position.y;
			if (zoomPosition < MinY)
			{
				CameraToZoom.transform.Translate(Vector3.forward * -ZoomDelta);
				bChanged = true;
				bOutOfBounds = true;
			} 
			else if (zoomPosition > MaxY)
			{
				CameraToZoom.transform.Translate(Vector3.forward * ZoomDelta);
				bChanged = true;
				bOutOfBounds = true;
			}
		}
	
		if (!bOutOfBounds && m_changeDelta != 0)
		{
			GameObject tester = new GameObject("ZoomTester");
			tester.transform.position = CameraToZoom.transform.position;
			tester.transform.rotation = CameraToZoom.transform.rotation;
			tester.transform.Translate(Vector3.forward * m_changeDelta);

			float testerPosition = tester.transform.position.y;
			bool bInBounds = true;
			if (StretchBounds)
			{
				if (testerPosition < MinY - StretchMinYDistance)
				{
					bInBounds = false;
				} 
				else if (testerPosition > MaxY + StretchMaxYDistance)
				{
					bInBounds = false;
				}
			} 
			else if (testerPosition < MinY)
			{
				bInBounds = false;
			} 
			else if (testerPosition > MaxY)
			{			
				bInBounds = false;
			}

			if (bInBounds)
			{
				bChanged = true;
				CameraToZoom.transform.position = tester.transform.position;
			}

			Destroy(tester);
			m_changeDelta = 0;
		}

		if (bChanged)
		{
			m_currentZoomPercentage = -(Mathf.Min((CameraToZoom.transform.position.y - m_startingYPosition) / (MaxY - m_startingYPosition), 1.0f));
        }
	}
}
