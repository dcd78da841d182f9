/*
 * Ties a unit to a gate: when the unit dies, a pooled Key object spawns at its position, flies to
 * the gate after two seconds and opens it on touch.
 */
using UnityEngine;

public class KeyHolder : MonoBehaviour {

	public GameObject gate;

	void Start () {

		if(gate == null)
			Debug.LogError("gate needs to be set");

		// One Key is prewarmed so the Get call at death has one ready.
		MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm("Key", 1);

		Messenger.AddListener<GameObject, GameObject>("KILLED_UNIT", OnUnitKilled);

	}

	void OnDestroy() {
		if (Messenger.HasListener("KILLED_UNIT"))
			Messenger.RemoveListener<GameObject, GameObject> ("KILLED_UNIT", OnUnitKilled);
	}

	void OnDrawGizmos() {
		if (gate != null) {
			Debug.DrawLine (transform.position, gate.transform.position, Color.red, 0.016f);
		}
	}

	/// <summary>
	/// KILLED_UNIT fires for every kill; only the death of this object sends the key.
	/// </summary>
	void OnUnitKilled(GameObject target, GameObject attacker) {
		if (target != gameObject)
			return;
		
		SendKey ();

		Die ();

	}

	void SendKey() {

		if(gate != null){
			GameObject go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get("Key");
			go.transform.position = gameObject.transform.position;

			FlyToGameObject fly = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<FlyToGameObject>(go);
			fly.target = gate;
			fly.delayBeforeStart = 2;
			fly.speed = 7;

			OpenGateOnTouch open = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<OpenGateOnTouch>(go);
			open.gate = gate;

			// Clearing gate makes the key a one-time send; a second call only logs an error.
			gate = null;

		}else{
			Debug.LogError ("Tried to destroy a gate that did not exist");
		}


	}

	/// <summary>
	/// Removes only this component; the GameObject itself stays.
	/// </summary>
	void Die() {
		Messenger.RemoveListener<GameObject, GameObject> ("KILLED_UNIT", OnUnitKilled);
		Destroy (this);
	}
}
