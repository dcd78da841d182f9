/*
 * Chooses a point near a target and asks the owner's Locomotion to walk there. With moveToBack, it
 * samples a 90-degree arc of radius randomArc around the target's facing or its reverse, sorts the
 * points by distance to the owner and picks among the nearest 30 percent. Otherwise it uses a
 * random local offset from the target. The point is then snapped to the NavMesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Moves the owner to a random position around a target.
	/// </summary>
	[ActionCategory("Jallatro")]
	public class LocomotionMoveToRandomAction : FsmStateAction
	{
		public FsmOwnerDefault ownerFsmGameObject;
		public FsmOwnerDefault targetFsmGameObject;
		public FsmFloat distance;
		public FsmFloat randomArc;
		public FsmBool moveToBack;

		/// <summary>
		/// Sets up the default values of any variables used in this Action.
		/// </summary>
		public override void Reset()
		{
		}

		/// <summary>
		/// Called when the action state is entered.
		/// </summary>
		public override void OnEnter()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerFsmGameObject);
			GameObject target = Fsm.GetOwnerDefaultTarget(targetFsmGameObject);

			Vector3 sampledPosition = Vector3.zero;

			if(moveToBack.Value == true && target != null)
			{
				owner.transform.LookAt(target.transform.position);
				float angle = Quaternion.Angle(owner.transform.rotation, target.transform.rotation);
				List<Vector3> goodPositions = new List<Vector3>();
				Vector3 targetAngles = target.transform.rotation.eulerAngles;
				// The arc is centred 180 degrees from the target's facing when the owner, now
				// facing the target, is turned more than 90 degrees from it.
				targetAngles.y += (angle > 90f && angle < 270f) ? 180: 0;
				// For a yaw of 30 the loop visits -15, -12 ... 72, giving 30 points.
				int startAngle = (int)targetAngles.y - 45;
				int endAngle = (int)targetAngles.y + 45;
				for (int a = startAngle; a < endAngle; a += 3)
				{
					float currentAngle = (float)a;
					// Sine on x and cosine on z place the point on a circle around the target at
					// that yaw, with y fixed at 0.
					float xRandomPosition = target.transform.position.x +
						randomArc.Value * Convert.ToSingle(Math.Sin(currentAngle * Mathf.Deg2Rad));
					float yRandomPosition = 0;
					float zRandomPosition = target.transform.position.z +
						randomArc.Value * Convert.ToSingle(Math.Cos(currentAngle * Mathf.Deg2Rad));
					Vector3 rayPos = new Vector3(xRandomPosition, yRandomPosition, zRandomPosition);
					goodPositions.Add (rayPos);
				}
				UnityEngine.Random.seed = UnityEngine.Random.Range (0, 1000);
				// With 30 points this is 9, and the int Random.Range excludes its upper bound, so
				// the choice is one of the nine nearest after sorting.
				int limiter = (int)Mathf.Ceil(Convert.ToSingle(goodPositions.Count * 0.3));
				int goodIndex = UnityEngine.Random.Range (0, limiter);
				QuickSort (ref goodPositions, 0, goodPositions.Count - 1, owner.transform.position);
				sampledPosition = goodPositions [goodIndex];
			}
			

			if (target != null)
			{				
				// A zero vector means the arc branch did not run. The fallback is scaled and
				// rotated with the target; for example, distance 2 and offset 0.5 give a point 2
				// local units ahead and 0.5 to the side.
				sampledPosition =
					(sampledPosition != Vector3.zero) ?
					sampledPosition : (target.transform.TransformPoint(new Vector3(UnityEngine.Random.Range(-randomArc.Value, randomArc.Value), 0, distance.Value)));
				NavMeshHit hit;
				// Searches within 5 units for the nearest NavMesh point; if none is found the
				// owner does not move.
				bool found = NavMesh.SamplePosition(sampledPosition, out hit, 5f, 1);

				Locomotion locomotion = owner.GetComponent<Locomotion>();
				if (found && locomotion != null)
				{
					locomotion.MoveTo(hit.position);
				}
			}


			Finish();
		}

		public static void QuickSort(ref List<Vector3> input, int left, int right, Vector3 position)
		{
			if(left < right)
			{
				int pivot = Partition(ref input, left, right, position);
				QuickSort(ref input, left, pivot-1, position);
				QuickSort(ref input, pivot+1, right, position);
			}
		}
		
		private static int Partition(ref List<Vector3> input, int left, int right, Vector3 position)
		{
			Vector3 pivot = input[right];
			Vector3 temp = Vector3.zero;
			int leftx = left;
			for(int i=left; i<right; i++)
			{
				if(Vector3.Distance(input[i], position) <= Vector3.Distance(pivot, position))
				{
					temp = input[i];
					input[i] = input[leftx];
					input[leftx] = temp;
					leftx++;
				}
			}
			// Puts the pivot at leftx, after every element whose distance is not greater than its
			// own.
			input[right] = input[leftx];
			input[leftx] = pivot;
			return leftx;
		}
	}
	
}
