/*
 * Reads the speed of an SNCameraController held in an object variable into a float variable,
 * either once or every frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Gets a given camera's speed.")]
    public class GetCameraSpeed : FsmStateAction
    {
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject cameraObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
	    public FsmFloat storeFloat;

	    /// <summary>
	    /// When true, the action does not finish, and OnUpdate refreshes the value every frame.
	    /// </summary>
	    public bool everyFrame;

	    public GetCameraSpeed()
	    {
	    }

	    public override void OnEnter()
	    {
		    DoGetCameraSpeed();
		
		    if (!everyFrame) {
			    Finish();
		    }
	    }

	    public override void OnUpdate()
	    {
		    DoGetCameraSpeed();
	    }

	    private void DoGetCameraSpeed()
	    {
		    if (cameraObject != null && cameraObject.Value != null) {
			    // An object of any other type casts to null, and the stored float is left
			    // unchanged.
			    SNCameraController scc = cameraObject.Value as SNCameraController;
			    if (scc != null) {
				    storeFloat.Value = scc.GetCameraSpeed ();
			    }
		    }
	    }
    }
}
