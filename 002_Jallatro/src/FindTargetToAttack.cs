/*
 * Every timeBetweenChecks seconds, if this unit is alive, has an enabled Attack and has no target
 * yet, searches its aggro radius on the opposing layer and assigns the closest collider found as
 * its target.
 */
using UnityEngine;

public class FindTargetToAttack : MonoBehaviour {

    public bool checkInvalidPath = false;
    public bool sphereCheck = false;
    public float timeBetweenChecks = 0.5F;

	// Use this for initialization
	void Start ()
    {
        RepeatCheckForTarget();
	}

    void RepeatCheckForTarget()
    {
        CheckForTarget();

        // The next check is scheduled after every check, including ones that returned early, so
        // polling never stops on its own.
        Invoke("RepeatCheckForTarget", timeBetweenChecks);
    }

    void CheckForTarget()
    {
        UnitStats stats = GetComponent<UnitStats>();
        if (stats == null)
        {
            return;
        }

        var destr = GetComponent<DestroyableObject>();
        if (destr == null || destr.destroyed == true)
        {
            return;
        }

        var attack = GetComponent<Attack>();
        if (attack == null || attack.enabled == false)
        {
            return;
        }

        if (attack.Target != null)
        {
            return;
        }

        var aggroRadius = stats.AggroRadius;

        int otherLayer = 16;
        // A unit on layer 16 looks for targets on layer 17. A unit on any other layer looks on
        // layer 16.
        if (gameObject.layer == 16)
        {
            otherLayer = 17;
        }

        Collider[] colliders = Physics.OverlapSphere(transform.position, aggroRadius, 1 << otherLayer);
        // Which of the overlapping colliders counts as closest is decided by
        // GameBehaviour.GetClosestCollider, using this component's sphereCheck and
        // checkInvalidPath settings.
        var coll = GameBehaviour.GetClosestCollider(gameObject, colliders, sphereCheck, 1 << gameObject.layer, checkInvalidPath, false);

        if (coll)
        {
            attack.Target = coll.gameObject;
        }
    }
}
