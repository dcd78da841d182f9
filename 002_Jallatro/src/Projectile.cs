using System.Collections.Generic;
using UnityEngine;
using Jallatro.Utils;
using Jallatro.Helpers;

[RequireComponent(typeof(UnitShaderSetup))]
public class Projectile : GameBehaviour
{
    private const float MIN_AUTO_KILL_DISTANCE = 15.0f;
    private const float HOMING_RADIUS = 15.0f;

    public delegate void TargetHitDelegate(DamageResult result);
    [HideInInspector] public TargetHitDelegate TargetHitCallback;

    public bool homeInOnDesiredTarget;
    public bool maxTravelDistanceAutoKillEnabled = true;
    public bool whenHomingSelectNewTargetIfTargetDies = true;
    public float homingRotationSpeed = 5.0f;
    public bool dieOnTouchWall = true;

    public GameObject splashExplosion;
    public GameObject splashStorm;
    public float splashDamageMultiplier;

    public float speedMultiplier = 1.0f;
    public int hitCountBeforeExploding = 1;

    private bool m_destroyed = false;

    private float m_autoKillDistanceLeft = MIN_AUTO_KILL_DISTANCE;
    private Vector3 m_lastPosition;
    private float m_distanceTravelled;
    private float m_nonTargetCollisionThreshold;

    private GameObject m_desiredTarget;
    private int m_desiredTargetLayer = -1;

    private Vector3 m_scaleAtAwakeTime;
    private int m_hitCountAtAwakeTime;

    private bool m_speedMultiplierApplied = false;
    private DamageInfo m_damageInfo;
    private List<GameObject> m_targetsTriedToHit;
    private List<GameObject> m_targetsActuallyHit;

    public void Reset()
    {
		if (gameObject.GetComponent<Collider>() != null)
		{
			gameObject.GetComponent<Collider>().enabled = true;
		}
		else
		{
			Debug.Log (gameObject + " missing collider", this);
		}

        enabled = true;

        // Connect rigid body to collider
		if (GetComponent<Rigidbody>() != null)
		{
			GetComponent<Rigidbody>().isKinematic = false;
		}
		else
		{
			Debug.Log (gameObject + " missing rigid body", this);
		}

        m_destroyed = false;
        m_lastPosition = transform.position;
        m_distanceTravelled = 0;
        m_autoKillDistanceLeft = MIN_AUTO_KILL_DISTANCE;
        m_nonTargetCollisionThreshold = 0.1f;
        m_speedMultiplierApplied = false;
        m_damageInfo = null;
        m_targetsTriedToHit = new List<GameObject>();
        m_targetsActuallyHit = new List<GameObject>();
        transform.localScale = m_scaleAtAwakeTime;
        hitCountBeforeExploding = m_hitCountAtAwakeTime;

        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().enabled = true;
        }

        if (hitCountBeforeExploding <= 0)
        {
            // Explode at least once
            hitCountBeforeExploding = 1;
        }
    }
    
    private void Awake()
    {
        m_scaleAtAwakeTime = transform.localScale;
        m_hitCountAtAwakeTime = hitCountBeforeExploding;
        Reset();
    }

	// Use this for initialization
	private void Start () 
	{
		if (gameObject.GetComponent<Collider>() == null)
		{
			Debug.Log ("Projectile [" + gameObject + "] doesn't have a collider so it won't work.");
		}

        m_lastPosition = transform.position;
	}
	
	private void OnTriggerEnter(Collider other)
    {
        if (other == null || other.gameObject == null || other.isTrigger)
        {
            return;
        }

        if (m_destroyed || (m_damageInfo == null) || (m_damageInfo.attacker == null))
        {
            return;
        }

        GameObject target = other.gameObject;

        // Make sure we aren't hitting ourself not the attacker
        if ((target == m_damageInfo.attacker) || LayerUtil.IsInLayerMask(target, 1 << m_damageInfo.attackerLayer))
        {
            return;
        }

        // Make sure we aren't hitting other projectiles
        Projectile otherProjectile = target.GetComponent<Projectile>();
        if (otherProjectile != null)
        {
            return;
        }

        // If projectile entered a world term
        if (gameObject.transform.position.y < 0.01f)
        {
            ExplodeProjectile();
            return;
        }
        
        // Check if the attacker hits a loot dropper
        if (LayerUtil.IsInLayerMask(m_damageInfo.attacker, 1 << 17) && target.GetComponent<LootDropper>() != null)
        {
            // Destroy projectile and return without damaging
            ExplodeProjectile();
            return;
        }

        // If we collide with non-target and things are really close then skip
        // Should make sure we are not near robot's body
        // Sometimes bounding sphere of robot and rocket don't collide with actual body or land
        bool isPassingBy = false;
        if (LayerUtil.IsInLayerMask(target, (1 << 18) | (1 << 0)))
        {
            // Bounding boxes of robot and rocket collided - time to check if rocket shouldn't explode
            RaycastHit hit;
            int avoidLayerMask = ~((1 << gameObject.layer) | (1 << target.layer));
            if (Physics.Linecast(other.transform.position, gameObject.transform.position, out hit, avoidLayerMask))
            {
                if (hit.distance <= m_nonTargetCollisionThreshold)
                {
                    isPassingBy = true;
                }
            }
        }

        // We don't want to explode when projectiles pass by a unit at close distance
        if (isPassingBy)
        {
            return;
        }

        // Check if we should explode on proximity to a wall (don't collide with other destructible)
        // Ex. Rocket should not hit an engie carrying box into the base
        if (dieOnTouchWall && target.GetComponent<UnitStats>() == null)
        {
            ExplodeProjectile();
            return;
        }

        // All other things we try and hit it
        TryHitTarget(target);
    }

    private void BroadcastTargetHitByProjectile(GameObject target)
    {
        if (m_damageInfo == null || m_damageInfo.attacker == null)
        {
            return;
        }

        HutongGames.PlayMaker.FsmEventData fsmEventData = new HutongGames.PlayMaker.FsmEventData();
        fsmEventData.GameObjectData = target;

        GameEventData targetHitEvent = new GameEventData();
        targetHitEvent.sender = m_damageInfo.attacker;
        targetHitEvent.receiver = m_damageInfo.attacker; // playmaker object
        targetHitEvent.eventName = "TARGET_HIT_BY_PROJECTILE";
        targetHitEvent.playMakerEventData = fsmEventData;

        GameEventUtil.SendGameObjectEvent(targetHitEvent);
    }

    private void BroadcastHitByProjectile(GameObject target)
    {
        if (m_damageInfo == null || m_damageInfo.attacker == null || target == null)
        {
            return;
        }

        HutongGames.PlayMaker.FsmEventData fsmEventData = new HutongGames.PlayMaker.FsmEventData();
        fsmEventData.GameObjectData = m_damageInfo.attacker;

        GameEventData hitEvent = new GameEventData();
        hitEvent.sender = m_damageInfo.attacker;
        hitEvent.receiver = target; // playmaker object
        hitEvent.eventName = "HIT_BY_PROJECTILE";
        hitEvent.playMakerEventData = fsmEventData;

        GameEventUtil.SendGameObjectEvent(hitEvent);
    }

    // Used to hit only one target (projectile not grenade/rocket)
    private void TryHitTarget(GameObject target)
    {
        if (target == null)
        {
            return;
        }

        // Make sure we don't hit after the first hit has been handled
        if (m_targetsTriedToHit.Contains(target))
        {
            return;
        }

        // Don't damage the same target multiple times
        m_targetsTriedToHit.Add(target);

        DestroyableObject destroyableObject = target.GetComponent<DestroyableObject>();
        if (destroyableObject == null || destroyableObject.destroyed)
        {
            // Try hitting each consecutive target until one is damaged or there are no targets
            return;
        }

        // Try bullet/grenade/rocket hit
        DamageResult damageResult = destroyableObject.Attacked(m_damageInfo);
        if (damageResult != null && damageResult.isHit)
        {
            // Notify owning scripts that it hit to refresh cooldowns
            IOnProjectileDamage[] onDamageScripts = GetComponents<IOnProjectileDamage>();
            foreach (IOnProjectileDamage damageFeedback in onDamageScripts)
            {
                damageFeedback.OnProjectileDidDamage(target);
            }

            // Projectile successfully hit and damaged a destructible
            m_targetsActuallyHit.Add(target);

            hitCountBeforeExploding--;

            // Broadcast messages on hit so Playmaker can listen too
            BroadcastTargetHitByProjectile(target);
            BroadcastHitByProjectile(target);

            if (TargetHitCallback != null)
            {
                TargetHitCallback(damageResult);
            }

            Sliceable sliceable = target.GetComponent<Sliceable>();

            if (sliceable != null)
            {
                SlicedHandler slicedHandler = target.GetComponent<SlicedHandler>();
                slicedHandler.Drag *= 6;
                TurboSlice.instance.shatter(target, 2);
            }
        }

        if (hitCountBeforeExploding <= 0)
        {
            // Used for Bullets, Explosion and Rockets to do their thing
            ExplodeProjectile();
        }
    }

    private void ExplodeProjectile()
    {
        // Don't exploded twice when callback explodes too fast before object is destoryed
        if (m_destroyed)
        {
            return;
        }

        m_destroyed = true;

        // Use splash damage or it is an Explosion Radius Yellow Ball explosion
        if (splashExplosion != null)
        {
            GameObject splashExplosionInstance = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(splashExplosion, transform.position, Quaternion.identity);
            splashExplosionInstance.transform.position = transform.position;

            if (splashExplosionInstance.transform.position.y <= 0.01f )
            {
                splashExplosionInstance.transform.Translate( 0.0f, 0.02f, 0.0f );
            }

            Explosive splashExplosive = splashExplosionInstance.GetComponent<Explosive>();

            if (splashExplosive != null && m_damageInfo != null && m_damageInfo.attacker != null)
            {
                // Copy a the damage info so we can apply upgraded splash damage bonuses
                DamageInfo damageInfo = m_damageInfo.Clone() as DamageInfo;
                float splashDamage = damageInfo.rawDamage * splashDamageMultiplier;

                // Add the damage directly so that the effects are set up, 0 means that it makes things explode
                damageInfo.rawDamage = 0;
                // Notice how we set the raw damage here, this way we get the same bonuses but a different _rawDamage
                splashExplosive.InitExplosion(damageInfo, splashDamage, 0);

                foreach (GameObject target in m_targetsActuallyHit)
                {
                    // Apply hit effects to that first hit target so that it looks like
                    // it blew up
                    splashExplosive.ApplyEffects(target);

                    // Don't damage same target twice with projectile and splash explosions
                    splashExplosive.IgnoreGameObject(target);
                }

                splashExplosive.StartExplosion();
            }
        }

        // Use splash damage or it is an Explosion Radius Red Sphere Sparkling explosion
        if (splashStorm != null)
        {
            GameObject splashStormInstance = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(splashStorm, transform.position, Quaternion.identity);
            Storm splashStormScript = splashStormInstance.GetComponent<Storm>();

            if (splashStormScript != null && m_damageInfo != null && m_damageInfo.attacker != null)
            {
                // Copy a the damage info so we can apply upgraded splash damage bonuses
                DamageInfo damageInfo = m_damageInfo.Clone() as DamageInfo;
                damageInfo.rawDamage = damageInfo.rawDamage * this.splashDamageMultiplier;

                // Notice how we set the raw damage here, this way we get the same bonuses but a different _rawDamage
                splashStormScript.InitStorm(damageInfo, 0);

                foreach (GameObject target in m_targetsActuallyHit)
                {
                    // Apply damage and effect
                    splashStormScript.TargetEnteredStorm(target, false);
                }

                splashStormScript.StartStorm();
            }
        }

		// Disable collider
		gameObject.GetComponent<Collider>().enabled = false;

        enabled = false;

        // Disconnect rigid body from collider so it no longer moves
		GetComponent<Rigidbody> ().isKinematic = true;

        // Play explosion animation and sound
        PFX.Notify(this, "HIT_UNIT");

        // Hide the projectile
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().enabled = false;
        }

        // Minimize projectile's display size before releasing it back to the pool
        // (to fade out particle trails more smoothly and dramatically)
        const float SHRINK_DURATION = 0.25f;
        const float EXTRA_RELEASE_DELAY = 5.75f;
        bool rescaleOnDetonation = true;

        if (rescaleOnDetonation)
        {
            LeanTween.scale(this.gameObject, Vector3.zero, SHRINK_DURATION);
        }

        // Stop all particle emission to make sure we get a decent shut-down (especially when projectiles pass out of view)
        ParticleSystemUtil.StopEmitters(gameObject);

        // Put the projectile back into our pool for recycling when it is done
        float releaseDelay = SHRINK_DURATION + EXTRA_RELEASE_DELAY;
        MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(gameObject, releaseDelay);
    }

    public void SetDamage(DamageInfo info)
    {
        m_damageInfo = info;
        m_damageInfo.isRanged = true;
    }

    public void SetDesiredTarget(GameObject desiredTarget)
    {
        m_desiredTarget = desiredTarget;
    }

    public void SetDesiredTargetLayer(int layer)
    {
        m_desiredTargetLayer = layer;
    }

    public void SetVelocity(Vector3 velocity)
    {
        float multiplier = m_speedMultiplierApplied ? 1.0f : speedMultiplier;
        m_speedMultiplierApplied = true;
        Rigidbody body = GetComponent<Rigidbody>();
        body.velocity = velocity * multiplier;
    }

    public void SetAutoKillDistance(float distance)
    {
        m_autoKillDistanceLeft = Mathf.Max(distance, MIN_AUTO_KILL_DISTANCE);
    }
		
	private void Update()
	{
        if (m_destroyed)
        {
            return;
        }

        if (homeInOnDesiredTarget)
        {
            UpdateHomingLogic();
        }

        Vector3 currentPosition = transform.position;
        Vector3 deltaPosition = currentPosition - m_lastPosition;
        m_lastPosition = currentPosition;

        // Update distance travelled and see if we need to auto kill this projectile
        m_distanceTravelled += deltaPosition.magnitude;

        if (maxTravelDistanceAutoKillEnabled)
        {
            m_autoKillDistanceLeft -= deltaPosition.magnitude;
            if (!m_destroyed && m_autoKillDistanceLeft <= 0.0f)
            {
                ExplodeProjectile();
            }
        }
	}

    private void UpdateHomingLogic()
    {
        if (!homeInOnDesiredTarget)
        {
            return;
        }
        
        if (m_desiredTarget != null)
        {
            DestroyableObject destroyable = m_desiredTarget.GetComponent<DestroyableObject>();
            if (destroyable && destroyable.destroyed)
            {
                m_desiredTarget = null;
            }
        }
            
        if (m_desiredTarget == null && whenHomingSelectNewTargetIfTargetDies)
        {
            SelectNewHomingTarget();
        }
        
        if (m_desiredTarget != null)
        {
            Vector3 desiredPosition = m_desiredTarget.transform.position;
            Vector3 deltaPosition = desiredPosition - transform.position;
            // Just head toward target
            deltaPosition.y = 0;
            Rigidbody body = GetComponent<Rigidbody>();
            float currentSpeed = body.velocity.magnitude;
            
            // Rotate
            Quaternion rotationToFaceTarget = Quaternion.LookRotation(deltaPosition);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotationToFaceTarget, homingRotationSpeed * Time.deltaTime);
            
            // Force forward momentum in direction of the rotation
            Vector3 newVelocity = transform.forward * currentSpeed;
            body.velocity = newVelocity;
        }
        
    }
    
    private void SelectNewHomingTarget()
    {
        m_desiredTarget = null;
        Collider[] nearbyColliders = Physics.OverlapSphere(gameObject.transform.position, HOMING_RADIUS, (1 << m_desiredTargetLayer));
        Collider closestCollider = GetClosestCollider(gameObject, nearbyColliders, true, 1 << gameObject.gameObject.layer, false, false);
        
        if (closestCollider)
        {
            m_desiredTarget = closestCollider.gameObject;
        }
    }

}
