/*
 * A unit's movement on the navigation mesh. MoveTo, MoveRelative and ChaseTarget give the unit a
 * path; each frame it walks along the path's corners at its UnitStats move speed (times the
 * animation speed), facing where it goes and driving the animator's "Speed" parameter. A chase
 * re-paths to its target every frame, halts while the target is in attack range, and is cancelled
 * (LOCOMOTION_CHASE_CANCELLED) once the target is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.AI;
using Jallatro.Utils;

/// <summary>
/// Keeps one path as an array of corners with an index into it: SetDestination fills both and sets
/// m_isMoving, Update lets a chase re-path or halt before FollowPath walks the unit, and Stop
/// clears them and zeroes the animator's Speed. Each instance is in a shared list from Awake to
/// OnDestroy, so SetEnableOnAllLocomotions can pause or resume every unit at once. Disabling a unit
/// stops it, so a re-enabled unit does not resume its old path.
/// </summary>
public class Locomotion : MonoBehaviour
{
	private const int ALL_AREAS = -1;
	private const float DEFAULT_MOVE_SPEED = 3f;
	private const float ARRIVE_DISTANCE = 0.05f;

	private static List<Locomotion> s_locomotions = new List<Locomotion>();

	private GameObject m_chaseTarget;
	private Vector3[] m_corners;
	private int m_cornerIndex;
	private bool m_isMoving;
	private float m_animationSpeed = 1f;

	public static void SetEnableOnAllLocomotions(bool enable)
	{
		foreach (Locomotion locomotion in s_locomotions)
		{
			if (locomotion != null)
			{
				locomotion.enabled = enable;
			}
		}
	}

	private void Awake()
	{
		s_locomotions.Add(this);
	}

	private void OnDestroy()
	{
		s_locomotions.Remove(this);
	}

	private void OnDisable()
	{
		Stop();
	}

	public GameObject ChaseTarget
	{
		get { return m_chaseTarget; }
		set
		{
			// Clearing the target stops the unit only if it was chasing, so setting null while
			// following a MoveTo path leaves that path running.
			bool wasChasing = m_chaseTarget != null;
			m_chaseTarget = value;
			if (m_chaseTarget != null)
			{
				// A new target is pathed to at once, before the next Update.
				SetDestination(m_chaseTarget.transform.position);
			}
			else if (wasChasing)
			{
				Stop();
			}
		}
	}

	public void MoveTo(Vector3 position)
	{
		// The field is cleared directly rather than through ChaseTarget, so the unit does not Stop
		// before taking the new path. If the target were left set, the next Update would re-path
		// back toward it.
		m_chaseTarget = null;
		SetDestination(position);
	}

	/// <summary>
	/// Moves along a screen direction (a joystick axis or a screen offset), turned into the ground
	/// plane as the main camera sees it.
	/// </summary>
	public void MoveRelative(Vector2 direction)
	{
		Vector3 forward = Vector3.forward;
		Vector3 right = Vector3.right;
		Camera camera = Camera.main;
		if (camera != null)
		{
			forward = camera.transform.forward;
			forward.y = 0f;
			forward.Normalize();
			// With a level forward of (0,0,1) this gives (1,0,0), the camera's right on the
			// ground.
			right = Vector3.Cross(Vector3.up, forward);
		}

		// The offset is capped at two units: a direction of (3,4) has magnitude 5 and moves the
		// unit 2 units along (0.6,0.8).
		float distance = Mathf.Min(direction.magnitude, 2f);
		Vector3 offset = (right * direction.x + forward * direction.y).normalized * distance;
		MoveTo(transform.position + offset);
	}

	public void WarpTo(Vector3 position)
	{
		Stop();
		transform.position = position;
	}

	public void Stop()
	{
		m_corners = null;
		m_isMoving = false;
		SetAnimatorSpeed(0f);
	}

	public bool IsMoving()
	{
		return m_isMoving;
	}

	public bool CanPathToPosition(Vector3 position)
	{
		NavMeshPath path = new NavMeshPath();
		return NavMesh.CalculatePath(transform.position, position, ALL_AREAS, path) && path.status == NavMeshPathStatus.PathComplete;
	}

	/// <summary>
	/// The length of the path to the position, or float.MaxValue when there is none.
	/// </summary>
	public float DistanceToPosition(Vector3 position)
	{
		NavMeshPath path = new NavMeshPath();
		if (!NavMesh.CalculatePath(transform.position, position, ALL_AREAS, path) || path.status != NavMeshPathStatus.PathComplete)
		{
			return float.MaxValue;
		}

		return AIHelper.TotalDistanceForPath(path, transform.position);
	}

	public float TotalDistanceToObject(Vector3 position)
	{
		return DistanceToPosition(position);
	}

	public float GetAnimationSpeed()
	{
		return m_animationSpeed;
	}

	public void ChangeAnimationSpeed(float speed)
	{
		m_animationSpeed = speed;
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.speed = speed;
		}
	}

	private void SetDestination(Vector3 position)
	{
		NavMeshPath path = new NavMeshPath();
		// Partial paths are kept, so the unit walks as far as it can reach. CanPathToPosition and
		// DistanceToPosition accept only complete paths.
		if (!NavMesh.CalculatePath(transform.position, position, ALL_AREAS, path) || path.status == NavMeshPathStatus.PathInvalid)
		{
			Stop();
			return;
		}

		m_corners = path.corners;
		m_cornerIndex = 0;
		m_isMoving = true;
	}

	private float GetMoveSpeed()
	{
		UnitStats stats = GetComponent<UnitStats>();
		float speed = (stats != null) ? stats.MoveSpeed : DEFAULT_MOVE_SPEED;
		// A move speed of 3 at animation speed 2 walks 6 units a second.
		return speed * m_animationSpeed;
	}

	private void SetAnimatorSpeed(float speed)
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetFloat("Speed", speed);
		}
	}

	private void Update()
	{
		// The chase runs first, so FollowPath moves along this frame's fresh path, or does nothing
		// once the chase has halted.
		if (m_chaseTarget != null)
		{
			UpdateChase();
		}

		if (m_isMoving)
		{
			FollowPath(Time.deltaTime);
		}
	}

	private void UpdateChase()
	{
		DestroyableObject targetDestroyable = m_chaseTarget.GetComponent<DestroyableObject>();
		if (targetDestroyable != null && targetDestroyable.destroyed)
		{
			ChaseTarget = null;
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = gameObject,
				receiver = gameObject,
				eventName = "LOCOMOTION_CHASE_CANCELLED"
			});
			return;
		}

		float distance;
		// While the target is in range the unit stays put and turns toward it, keeping level. It
		// does not re-path.
		if (DistanceUtil.IsInRelativeAttackRange(gameObject, m_chaseTarget, 0.8f, 1f, out distance))
		{
			if (m_isMoving)
			{
				Stop();
			}
			Vector3 lookAt = m_chaseTarget.transform.position;
			lookAt.y = transform.position.y;
			transform.LookAt(lookAt);
			return;
		}

		SetDestination(m_chaseTarget.transform.position);
	}

	private void FollowPath(float deltaTime)
	{
		float speed = GetMoveSpeed();
		float step = speed * deltaTime;
		Vector3 position = transform.position;

		// One frame's step can pass several corners. Corners within ARRIVE_DISTANCE count as
		// reached. With a step of 1 and corners 0.4 and 2 away, the first is reached and the unit
		// moves the remaining 0.6 toward the second.
		while (m_corners != null && m_cornerIndex < m_corners.Length)
		{
			Vector3 corner = m_corners[m_cornerIndex];
			Vector3 toCorner = corner - position;
			float distance = toCorner.magnitude;
			if (distance <= ARRIVE_DISTANCE)
			{
				m_cornerIndex++;
				continue;
			}

			Vector3 facing = new Vector3(toCorner.x, 0f, toCorner.z);
			if (facing.sqrMagnitude > 0f)
			{
				transform.rotation = Quaternion.LookRotation(facing);
			}

			if (step < distance)
			{
				transform.position = position + toCorner * (step / distance);
				SetAnimatorSpeed(speed);
				return;
			}

			position = corner;
			step -= distance;
			m_cornerIndex++;
		}

		// The path is used up: the unit is set on its last corner, stopped, and its UnitController
		// is told it arrived.
		transform.position = position;
		Stop();

		UnitController unitController = GetComponent<UnitController>();
		if (unitController != null)
		{
			unitController.TargetPositionReached();
		}
	}
}
