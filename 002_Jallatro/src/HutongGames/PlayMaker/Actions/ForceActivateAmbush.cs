/*
 * Finds a GameObject by name and triggers its AmbushActivator. It can also move the spawned
 * entities to ambushLocation.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Force trigger an AmbushActivator component.")]
    public class ForceActivateAmbush : FsmStateAction
    {
		[RequiredField]
		public FsmString gameObjectName;
        public bool setAmbushLocation = false;
        public FsmVector3 ambushLocation;

	    public ForceActivateAmbush()
	    {
	    }

	    public override void OnEnter()
	    {
		    // A null or empty name, a missing object or a missing AmbushActivator all skip the
		    // work, and the action finishes anyway.
		    if (gameObjectName != null && !string.IsNullOrEmpty (gameObjectName.Value)) {
			    GameObject go = GameObject.Find(gameObjectName.Value);
			    if (go != null) {
				    AmbushActivator ambushActivator =  go.GetComponent<AmbushActivator>();
				    if (ambushActivator != null) {
					    ambushActivator.ActivateAmbush();
                        // The move runs only after ActivateAmbush has been called.
                        if (setAmbushLocation) {
                            ambushActivator.MoveSpawnedEntities(ambushLocation.Value);
                        }
				    }
			    }
		    }

		    Finish ();
	    }
    }
}
