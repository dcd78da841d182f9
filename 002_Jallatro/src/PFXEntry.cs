/*
 * One particle effect of a PFXController: the effect prefab fired on a PFX event, where it goes
 * (fired in place, or following the object) and how long it plays before it returns to the pool.
 */
using UnityEngine;

[System.Serializable]
public class PFXEntry
{
	public string eventName;
	public GameObject pfx;
	public PFXBehavior behavior;
	public Vector3 offset;
	public float duration = 3f;
}
