/*
 * Periodically checks whether the object is at or below a height threshold. If so, it hits the
 * object's DestroyableObject with one large damage amount, unless it is already destroyed.
 */
using UnityEngine;

public class TakeDamageBelowHeight : MonoBehaviour 
{ 

	public float heightThresholds = -5.5f;
	public float damagePerTick = 1000000f;
	public float checkFrequency = 3f;
	public bool logErrorIfOccurs = true;

	void Start() 
	{ 
		// Check is invoked by name, first after checkFrequency seconds and then at that interval,
		// e.g. every 3 s.
		InvokeRepeating("Check", checkFrequency, checkFrequency);
	}
	
	void Check() 
	{
		if (transform.position.y <= heightThresholds) 
		{
			DestroyableObject destroyableObject = GetComponent<DestroyableObject>();
			if (destroyableObject != null && destroyableObject.destroyed)
			{
				return;
			}
			
			if (logErrorIfOccurs)
			{
				Debug.LogError("Unit [" + gameObject + "] is below heightThreshold. Damaging him. ", gameObject);
			} 

			if (destroyableObject != null && !destroyableObject.destroyed)
			{
				DamageInfo damageInfo = new DamageInfo(null, damagePerTick);
				destroyableObject.Attacked(damageInfo);
			}
		}
	}
}
