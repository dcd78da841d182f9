/*
 * When a collider on LayerMask first enters this trigger, every collider within ActivateRadius
 * that matches AggroMask is sent an AGGRO event that carries the entering object. The component
 * then removes itself, so it fires only once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

public class AggroActivator : MonoBehaviour {

	private bool triggered = false;
	public LayerMask LayerMask;
	public LayerMask AggroMask;
	public float ActivateRadius = 10f;

	void OnTriggerEnter(Collider other)
	{
		if (triggered == false)
		{
			// Check if other is owner of the layer
			if (LayerUtil.IsInLayerMask(other.gameObject, LayerMask))
			{
				Collider[] cols = Physics.OverlapSphere(transform.position, ActivateRadius, ( int ) AggroMask);
				foreach (Collider col in cols)
				{
					FsmEventData data = new FsmEventData();
					data.GameObjectData = other.gameObject;

					GameEventUtil.SendGameObjectEvent(new GameEventData(){ receiver = col.gameObject, eventName = "AGGRO", playMakerEventData = data }, false);
				}

				triggered = true;

				Destroy(this);
			}				

		}
		
	}

}
