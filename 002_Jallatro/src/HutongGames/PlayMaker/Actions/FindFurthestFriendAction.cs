/*
 * Picks the object on the owner's own layer that is farthest from the owner within a radius of
 * 100, skipping the owner itself and any object with Stationary. It stores the result, or null
 * when nothing qualifies.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Finds a friend whom is lindering behind.")]
    public class FindFurthestFriendAction : FsmStateAction
    {
	    public FsmOwnerDefault fsmOwnerObject;

		[Tooltip("Store the closest object.")]
	    public FsmGameObject storeObject;

	    public FindFurthestFriendAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    FindFurthestFriend ();
		    Finish ();
	    }

	    private void FindFurthestFriend ()
	    {
		    GameObject fromObj = this.Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

		    GameObject target = null;
		    
		    // find the furthest friend away from me
		    float furthestDistance = 0;

		    // The layer mask is built from the owner's layer only, so the candidates are colliders
		    // that share that layer.
		    Collider[] colliders = Physics.OverlapSphere (fromObj.transform.position, 100, (int)LayerUtil.IncludeLayers (new int[]{ fromObj.layer }));
		    foreach (Collider coll in colliders) {
                Stationary stationary = coll.gameObject.GetComponent<Stationary>();

			    if (coll.gameObject != fromObj && stationary == null) {
				    float dist = Vector3.Distance (fromObj.transform.position, coll.gameObject.transform.position);

				    // The comparison is strictly greater than. A tie keeps the earlier collider,
				    // and objects at distance 0 are never picked. Example: distances of 5 and 12
				    // pick the one at 12.
				    if (dist > furthestDistance) {
					    furthestDistance = dist;
					    target = coll.gameObject;
				    }
			    }
		    }
		    
		    storeObject.Value = target;
	    }
    }
}
