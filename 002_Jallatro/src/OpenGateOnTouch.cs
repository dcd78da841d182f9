/*
 * Opens every Gate on the assigned gate object and its children when that object enters this
 * trigger. It can then release this object to the ObjectPoolManager. Start only logs errors for a
 * missing gate or Gate component.
 */
using UnityEngine;

public class OpenGateOnTouch : MonoBehaviour
{
	public GameObject gate;
	public bool killThisGameObjectOnOpen = true;

	// Use this for initialization
	void Start ()
    {
		if(gate == null)
        {
			Debug.LogError("We need a gate to work..");
		}
		else if(gate.GetComponent<Gate>() == null)
        {
			Debug.LogError("Gate needs a gate component to work");
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Only the gate object itself entering the trigger counts; any other collider is ignored.
		if(other.gameObject != gate)
			return;

        OpenGate();
	}

    void OpenGate()
    {
        //open the gate
        foreach(Gate g in gate.GetComponentsInChildren<Gate>())
        {
            // GetComponentsInChildren includes the gate object itself, so its own Gate is opened
            // too.
            g.Open();
        }
        
        //Release this object back into the pool
        if(killThisGameObjectOnOpen)
            MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(gameObject, 0f);
    }
}
