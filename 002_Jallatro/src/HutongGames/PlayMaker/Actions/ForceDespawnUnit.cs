/*
 * Finds a GameObject by name and calls DespawnUnit on its DespawnPoint. A null or empty name, a
 * missing object or a missing component means nothing happens, and the action finishes either way.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Despawn a unit.")]
    public class ForceDespawnUnit : FsmStateAction
    {
		[RequiredField]
		public FsmString gameObjectName;

	    public ForceDespawnUnit()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (gameObjectName != null && !string.IsNullOrEmpty (gameObjectName.Value)) {
			    GameObject go = GameObject.Find(gameObjectName.Value);
			    if (go != null) {
				    DespawnPoint despawnPoint =  go.GetComponent<DespawnPoint>();
				    if (despawnPoint != null) {
					    despawnPoint.DespawnUnit();
				    }
			    }
		    }

		    Finish ();
	    }
    }
}
