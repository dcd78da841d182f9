using UnityEngine;

/// <summary>
/// A script that unparent a child gameObject when the Unity start.
/// This script can be used in gameobject child particle systems so that unity can add them own parentage logic.
/// </summary>
public class UnparentOnStart : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		transform.parent = null;
	}
}
