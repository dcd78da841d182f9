/*
 * Prepares one squad member in advance and releases it into the squad on demand. Start builds a
 * unit model from unitName with the inspector rank and level, instantiates it at this point's
 * position and rotation, and arms it; a coroutine then hides it two frames later.
 * TriggerSquadMemberSpawn acts only once. After spawnDelay seconds, SpawnSquadMember registers the
 * hidden unit with the SquadManager and shows it with a swap-in animation, and ApplySwapInForce
 * knocks back, shatters and damages what is around it. m_unitSpawn is the shared handle: it stays
 * null if Start failed, which makes the later spawn do nothing, and it is cleared once the unit is
 * handed over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Newtonsoft.Json;

public class SpawnSquadMemberPoint : MonoBehaviour
{
	/// <summary>
	/// These constants are passed to Impact.ResolveImpactForce for every collider caught by the
	/// swap-in knockdown sphere, and the radius also sets that sphere's size.
	/// </summary>
	private const float SWAP_IN_IMPACT_FORCE = 100.0f;
	private const float SWAP_IN_IMPACT_RADIUS = 8.0f;
	private const float SWAP_IN_KNOCKDOWN_TRESHOLD = 13.0f;

	public string weaponName = string.Empty;
	public string unitName = string.Empty;
	public int unitLevel = 1;
	public int unitRank = 1;
	public float spawnDelay;

	private UnitItemModel m_unitModel;
	/// <summary>
	/// m_unitSpawn stays set from Start until SpawnSquadMember hands the unit over and then becomes
	/// null, so later coroutines find nothing to act on.
	/// </summary>
	private GameObject m_unitSpawn;
	private bool m_spawnTriggered;

	private void Start()
	{
		if(m_unitModel == null) {
			if(string.IsNullOrEmpty(unitName)) {
				Debug.LogWarning("SpawnSquadMemberPoint is missing unit name.", this);
				return;
			}

			// Rank and Level temp.
			Dictionary<string, object> json = new Dictionary<string, object>();
			// The rank and level are serialized into a small JSON object, for example
			// {"rank":1,"level":1} with the defaults, which DeserializeItemModel reads as the
			// model's data.
			json.Add("rank", unitRank);
			json.Add("level", unitLevel);

			// Get Unit Model.
			m_unitModel = ItemUtil.DeserializeItemModel(unitName, JsonConvert.SerializeObject(json)) as UnitItemModel;

			if(m_unitModel == null) {
				Debug.LogWarning("SpawnSquadMemberPoint is unable to create unitModel for " +unitName + ".", this);
				return;
			}

			m_unitModel.objectId = System.Guid.NewGuid().ToString();
			m_unitModel.name = unitName;
			ItemUtil.PreLoadItem(m_unitModel);
			
			// Set stuff 
			m_unitSpawn = ItemUtil.InstantiateItem(m_unitModel);
			if(m_unitSpawn == null) {
				Debug.LogWarning("Error instantiating squad member: " + m_unitModel.name + " could not be instantiated.");
				return;
			}

			// Set Position and rotation
			m_unitSpawn.transform.position = transform.position;
			m_unitSpawn.transform.rotation = transform.rotation;

			// Attach specified equipment.
			bool attachedWeapon = false;
			if(!string.IsNullOrEmpty(this.weaponName)) {
				GameObject weapon = Provision.AttachGenericWeapon(m_unitSpawn, this.weaponName);
				if(weapon) {
					Weapon itemWeapon = weapon.GetComponent<Weapon>();
					if(itemWeapon) {
						attachedWeapon = true;
						itemWeapon.chanceOfHitEffectSelf = 0;
						itemWeapon.chanceOfHitEffectTarget = 0;
					}
				}
			}
			
			// Attach equipment (to ensure standard as we might have not assigned any equipment)
			if(!attachedWeapon) {
				Provision.AttachEquipment(m_unitSpawn);
			}

			StartCoroutine(this.DelayedDisableSpawnedUnit());
		}
	}

	IEnumerator DelayedDisableSpawnedUnit()
	{
		// Wait the spawned unit to initiate. Otherwise the the health bar might not appear.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if(m_unitSpawn) {
			m_unitSpawn.SetActive(false);
		}
	}

	public void TriggerSquadMemberSpawn()
	{
		if(!m_spawnTriggered) {
			m_spawnTriggered = true;
			StartCoroutine(this.SpawnSquadMember());
		}
	}

	IEnumerator SpawnSquadMember()
	{
		yield return new WaitForSeconds(this.spawnDelay);
		
		// Nothing happens if Start returned early, because then the model or the spawned unit is
		// null.
		if(this.m_unitModel != null && m_unitSpawn != null) {
			// Delay make sure the script will have enough time to get initiated componentized value.
			m_unitSpawn.SetActive(true);
			MonoBehaviourSingleton<SquadManager>.instance.AddSquadMember(m_unitSpawn);
			// The unit is active only long enough for AddSquadMember to see it. It is then hidden
			// again for one frame before the visible swap-in.
			m_unitSpawn.SetActive(false);

			yield return null;

			// Play swap in anim
			if(m_unitSpawn != null) {
				m_unitSpawn.SetActive(true);
				Animator unitSpawnAnimator = m_unitSpawn.GetComponent<Animator>();
				if(unitSpawnAnimator != null) { 
					unitSpawnAnimator.Play("SwapIn");
					// ApplySwapInForce reads m_unitSpawn, so it must run before that field is
					// cleared below. Units without an Animator get neither the animation nor the
					// force.
					ApplySwapInForce();
				}

				m_unitSpawn = null;
			}

			PFX.Notify(this.gameObject, "UNIT_SPAWNED");
		}
	}

	void ApplySwapInForce() 
	{
		if(m_unitSpawn != null) {
			Vector3 unitSpawnPosition = m_unitSpawn.transform.position;

			// Apply knockdown.
			Collider[] colliders = Physics.OverlapSphere(unitSpawnPosition, SWAP_IN_IMPACT_RADIUS, 131072);
			foreach(Collider collider in colliders) {
				Impact.ResolveImpactForce(m_unitSpawn, collider.gameObject, SWAP_IN_IMPACT_FORCE, 
				                          true, SWAP_IN_IMPACT_RADIUS, true, 
				                          SWAP_IN_KNOCKDOWN_TRESHOLD);
			}

			// Slice nearest objects.
			float maxDistance = 3.0f;
			Collider[] slicables = Physics.OverlapSphere(unitSpawnPosition, maxDistance, 1);
			foreach (Collider slicable in slicables)
			{
				GameObject slicableObject = slicable.gameObject;
				Sliceable sliceable = slicableObject.GetComponent<Sliceable>();
				if(sliceable != null)
				{
					float distance = Vector3.Distance(unitSpawnPosition, slicableObject.transform.position);
					int maxVolume = 5;
					// Weight falls linearly with distance: at 0 it is 5, at 1.5 it is floor(2.5) =
					// 2, and at 3 it is 0.
					int weight = (int)Mathf.Floor(maxVolume * (1.0f - (distance / maxDistance)));
				
					TurboSlice.instance.shatter(slicableObject, weight);
				}
			}

			// Damage nearby destroyable objects.
			float damageRadius = 3.0f;
			Collider[] destroyables = Physics.OverlapSphere(unitSpawnPosition, damageRadius, 262144);
			foreach (Collider destroyable in destroyables)
			{
				GameObject destroyableObject = destroyable.gameObject;
				DestroyableObject destroyableObjectBehaviour = destroyableObject.GetComponent<DestroyableObject>();
				if(destroyableObjectBehaviour != null && !destroyableObjectBehaviour.destroyed) {
					float damage = 15.0f;
					// Only objects whose current health is below 15 are attacked, so the swap-in
					// finishes off weakened objects and leaves healthier ones untouched.
					if(destroyableObjectBehaviour.CurrentHealth < damage) {
						destroyableObjectBehaviour.Attacked(new DamageInfo(m_unitSpawn, damage));
					}
				}
			}
		}
	}
	
}
