/*
 * Instantiates a prefab as a state action, placing it at a spawn point or at an absolute position,
 * locally or through Network.Instantiate, then stores it, optionally schedules its destruction and
 * parents it under a UI object. All of this happens in one pass of OnEnter, which then calls
 * Finish, so the state can move on in the same frame. When no prefab is set, nothing is created
 * and the action still finishes.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Creates a Game Object, usually from a Prefab.")]
	public class CreateUIObject : FsmStateAction
	{

		public CreateUIObject ()
		{
		}

		[RequiredField]
		[Tooltip("GameObject to create. Usually a Prefab.")]
		public FsmGameObject gameObject;

		[Tooltip("Optional Spawn Point.")]
		public FsmGameObject spawnPoint;

		[Tooltip("Position. If a Spawn Point is defined, this is used as a local offset from the Spawn Point position.")]
		public FsmVector3 position;

		/// <summary>
		/// The offset is turned into a world position by the spawn point's TransformPoint, so the
		/// spawn point's rotation and scale apply to it. It is used only when a spawn point is set
		/// and the value is not zero.
		/// </summary>
		public FsmVector3 transformPoint;

		[Tooltip("Rotation. NOTE: Overrides the rotation of the Spawn Point.")]
		public FsmVector3 rotation;

		public FsmFloat destroyIn;

		[UIHint(UIHint.Variable)]
		[Tooltip("Optionally store the created object.")]
		public FsmGameObject storeObject;

		[Tooltip("Parent that the object would attach to.")]
		public FsmGameObject parent;

		[Tooltip("Use Network.Instantiate to create a Game Object on all clients in a networked game.")]
		public FsmBool networkInstantiate;

		[Tooltip("Usually 0. The group number allows you to group together network messages which allows you to filter them if so desired.")]
		public FsmInt networkGroup;

		public bool firstSibling;
		/// <summary>
		/// Applied to the created object's RectTransform after parenting. When firstSibling is also
		/// set, it is applied afterwards and wins.
		/// </summary>
		public FsmInt siblingIndex;

		public override void Reset ()
		{
			gameObject = null;
			spawnPoint = null;
			parent = null;
			transformPoint = null;
			position = new FsmVector3 { UseVariable = true };
			rotation = new FsmVector3 { UseVariable = true };
			storeObject = null;
			networkInstantiate = false;
			destroyIn = null;
			networkGroup = 0;
		}

		public override void OnEnter ()
		{
			GameObject go = gameObject.Value;
			if (go != null) {
				Vector3 spawnPosition = Vector3.zero;
				Vector3 normal = Vector3.up;
				if (spawnPoint.Value != null) {
					spawnPosition = spawnPoint.Value.transform.position;
					if (!position.IsNone) {
						// Example: a spawn point at (10,0,0) with a position of (0,2,0) gives
						// (10,2,0).
						spawnPosition = spawnPosition + position.Value;
					}
                    // This replaces the position computed above instead of adding to it.
                    if (!transformPoint.IsNone && transformPoint.Value != Vector3.zero) {
                        spawnPosition = spawnPoint.Value.transform.TransformPoint(transformPoint.Value);
					}
					// These are Euler angles. An explicit rotation replaces the spawn point's
					// rotation and is not combined with it.
					normal = (!rotation.IsNone) ? rotation.Value : spawnPoint.Value.transform.eulerAngles;
				} else {
					if (!position.IsNone) {
						spawnPosition = position.Value;
					}
					if (!rotation.IsNone) {
						normal = rotation.Value;
					}
				}
				GameObject createdObject;
				if (!networkInstantiate.Value) {
					createdObject = (GameObject)UnityEngine.Object.Instantiate (go, spawnPosition, Quaternion.Euler (normal));
				} else {
					createdObject = (GameObject)UnityEngine.Network.Instantiate (go, spawnPosition, Quaternion.Euler (normal), networkGroup.Value);
				}

				storeObject.Value = createdObject;

				// A value of zero or less keeps the object alive.
				if (destroyIn.Value > 0) {
					UnityEngine.Object.Destroy (createdObject, destroyIn.Value);
				}

				if (parent != null && parent.Value != null &&createdObject) {
					// Parenting happens after the object has been placed at its world position,
					// and the sibling ordering below depends on the object already being a child
					// of parent.
					UIUtil.AttachChild (parent.Value, createdObject, false);
					RectTransform rectTransform = createdObject.GetComponent<RectTransform> ();
					if (rectTransform) {
						rectTransform.SetSiblingIndex (siblingIndex.Value);
					}
					if (rectTransform && firstSibling) {
						rectTransform.SetAsFirstSibling ();
					}
				} 
			}

			// Finish is reached whether or not a prefab was set.
			Finish ();
		}
	}
}
