/*
 * A UI panel that shows a 3D object of the game: the object is placed at the panel's container
 * (the panel itself when none is set), put in the panel's layer so the UI camera draws it, and
 * kept out of physics. It can pop in from nothing. Clear takes it away.
 */
using UnityEngine;
using Jallatro.Utils;

public class GameObjectPreviewPanel : MonoBehaviour
{
	public Transform container;
	public float popInTime = 0.3f;

	public GameObject previewObject { get; private set; }

	public virtual void Clear()
	{
		if (previewObject != null)
		{
			Destroy(previewObject);
		}

		previewObject = null;
	}

	protected void ShowObject(GameObject go, bool popIn)
	{
		Clear();
		previewObject = go;

		if (go == null)
		{
			return;
		}

		Transform parent = (container != null) ? container : transform;
		go.transform.SetParent(parent, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		LayerUtil.SetLayer(go, parent.gameObject.layer, true);

		foreach (Rigidbody body in go.GetComponentsInChildren<Rigidbody>())
		{
			body.isKinematic = true;
		}

		if (popIn)
		{
			Vector3 scale = go.transform.localScale;
			go.transform.localScale = Vector3.zero;
			LeanTween.scale(go, scale, popInTime).setEase(LeanTweenType.easeOutBack);
		}
	}
}
