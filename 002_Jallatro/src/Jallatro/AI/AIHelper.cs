/*
 * Static AI helpers that choose a random near point on an arc around a subject, find a live target
 * or nearest collider in a layer mask, hand targets to Locomotion and Attack, and measure NavMesh
 * path length. RandomLocationOnArc sorts its candidates with QuickSort and Partition, then picks
 * from the nearest ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallatro.AI
{
	public class AIHelper 
	{
		public static Vector3 RandomLocationOnArc(Transform self, Vector3 subjectCenter, float radius, Quaternion rotation, int step = 3, int angleSpread = 90)
		{
			// Turns the caller to face the subject, which changes self's rotation; the angle below
			// compares that facing with rotation.
			self.transform.LookAt(subjectCenter);
			var viewAngle = Quaternion.Angle(self.rotation, rotation);
			var spots = new List<Vector3>();
			var tmpAngle = rotation.eulerAngles;

			// When the caller faces within 90 degrees of rotation, the arc is centred on the
			// opposite side.
			tmpAngle.y += (viewAngle <= 90 || viewAngle >= 270) ? 180u : 0u;

			// Example: yaw 30, spread 90 and step 3 give angles -15 to 72, which is thirty points;
			// angleSpread must be at least 2 or the list stays empty.
			var start = (int)tmpAngle.y - angleSpread/2;
			var end = (int)tmpAngle.y + angleSpread/2;

			for (var angle = start; angle < end; angle += step) 
			{
				var tmpAngleRad = angle;
				// Degrees become radians, and sine gives x while cosine gives z, so angle 0 lies
				// along +z from the subject, on the y = 0 plane.
				var tmpX = subjectCenter.x + radius * Convert.ToSingle(Math.Sin(tmpAngleRad * 0.0174532924));
				var tmpY = 0f;
				var tmpZ = subjectCenter.z + radius * Convert.ToSingle(Math.Cos(tmpAngleRad*0.0174532924));
				var item = new Vector3(tmpX, tmpY, tmpZ);

				spots.Add(item);
			}

			// Get random closest spot
			UnityEngine.Random.seed = UnityEngine.Random.Range(0, 1000);
			// Thirty spots give ceil(9) = 9, so after sorting p picks one of the nine nearest.
			var btSpot = (int)Mathf.Ceil(Convert.ToSingle(spots.Count() * 0.3));
			var p = UnityEngine.Random.Range(0, btSpot);

			// Sort spots by closest to farthest
			AIHelper.QuickSort(ref spots, 0, spots.Count-1, self.transform.position);

			return spots[p];
		}

		/// <summary>
		/// Optional function, if AttackScriptBase is to attack using this script then it will be called
		/// Allow for self defense
		/// </summary>
		public static GameObject GetEligibleSubject(GameObject self, float radius, LayerMask mask, bool autoAttack = false)
		{
			var destroyable = self.GetComponent<DestroyableObject>();
			if(destroyable && destroyable.destroyed)
			{
				return null;
			}

			GameObject gObject = null;
			Collider[] hitColliders = Physics.OverlapSphere(self.transform.position, radius, mask);
			if (hitColliders != null && hitColliders.Length > 0) 
			{
				for(var i = 0; i < hitColliders.Length; i++)
				{
					var dObject = hitColliders[i].gameObject.GetComponent<DestroyableObject>();

					if(dObject && dObject.destroyed)
					{
						continue;
					}

					// Later hits overwrite earlier ones, so this returns the last live collider in
					// overlap order, not the nearest.
					gObject = hitColliders[i].gameObject;
				}

				if (gObject != null && autoAttack) 
				{
					AttackTarget(self, gObject, true);
				}
			}
			return gObject;
		}

		public static GameObject GetNearestFriend(GameObject self, LayerMask mask)
		{
			GameObject nearestGObject = null;
			// Uses a fixed 100-unit search radius; self's own collider is removed so it is never
			// its own nearest, and the result is null when none remain.
			var listColliders = new List<Collider>(Physics.OverlapSphere(self.transform.position, 100f, mask));
			listColliders.Remove(self.GetComponent<Collider>());

			List<Collider> sortedColliders = listColliders.OrderBy(col => Vector3.Distance(self.transform.position, col.gameObject.transform.position)).ToList();
			nearestGObject = sortedColliders.Count > 0 ? sortedColliders[0].gameObject : nearestGObject;

			return nearestGObject;
		}

		public static void AttackTarget(GameObject self, GameObject target, bool chase = false)
		{
			// ChaseTarget is set even to null, while Attack.Target only changes for a non-null
			// target.
			if (chase)
			{
				var locomotion = self.GetComponent<Locomotion>();
				if (locomotion != null) 
				{
					locomotion.ChaseTarget = target;
				}
			}

			var attack = self.GetComponent<Attack>();
			if (attack != null && target != null) 
			{
				attack.Target = target;
			}
		}

		public static float TotalDistanceForPath(NavMeshPath path, Vector3 startingPosition)
		{
			if (path.corners.Count() == 0)
			{
				return 0f;
			}

			// Example: starting at the origin, corners (3,0,4) and (3,0,10) give 5 + 6 = 11.
			var totalDistance = Vector3.Distance(startingPosition, path.corners[0]);
			for (var i = 1; i < path.corners.Length; i++)
			{
				totalDistance += Vector3.Distance(path.corners[i - 1], path.corners[i]);
			}
			return totalDistance;
		}


		/// <summary>
		/// Sorts in place, ascending by distance to position.
		/// </summary>
		public static void QuickSort(ref List<Vector3> input, int left, int right, Vector3 position)
		{
			if(left < right) 
			{
				int p = Partition(ref input, left, right, position);
				QuickSort(ref input, left, p-1, position);
				QuickSort(ref input, p+1, right, position);
			}
		}

		private static int Partition(ref List<Vector3> input, int left, int right, Vector3 position)
		{
			// The last element is the pivot; items no farther than it are swapped below boundary,
			// then the pivot lands at boundary, its final index.
			var pivot = input[right];
			var tmp = Vector3.zero;
			int boundary = left;

			for (int i = left; i < right; i++)
			{
				var iDist = Vector3.Distance(input[i], position);
				var pivotDist = Vector3.Distance(pivot, position);

				if(iDist <= pivotDist)
				{
					tmp = input[i];
					input[i] = input[boundary];
					input[boundary] = tmp;
					boundary++;
				}
			}

			input[right] = input[boundary];
			input[boundary] = pivot;

			return boundary;
		}
	}
}
