using UnityEngine;
using Jallatro.Utils;

/// <summary>
/// Use this script to make a wall on the grid face the camera and defined location.
/// </summary>
public class BuildingGridBillboard : MonoBehaviour 
{
	public Vector3 billboardPosition = new Vector3(7, 5, -10);

	void Update () 
	{
		RectTransform rectTransform = (RectTransform)transform;
		Vector3 cameraVectorFromObject = CameraUtil.GetMainCamera().transform.rotation * Vector3.back;
		Vector3 up = CameraUtil.GetMainCamera().transform.rotation * Vector3.up;
		rectTransform.LookAt(transform.position + cameraVectorFromObject, up);
		rectTransform.localPosition = billboardPosition;
	}
}
