using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class AttachedEquipment : MonoBehaviour
{
	public delegate void EquipmentCallback(EquipmentSlot equipmentSlot, GameObject equipment, bool attached);
	private struct AttachedItem
	{
		public AttachPoint attachPoint;
		public GameObject item;
	}

	[System.Serializable]
	public class AttachPoint
	{
		public string name;
		public EquipmentSlot equipmentSlot;
		public int priority;
		[HideInInspector]
		public GameObject attachPoint;
		public Vector3 rotationOffset = Vector3.zero;
		public string overrideAttachPointName = string.Empty;
		
		public Vector3 Euler
		{
			get { return attachPoint.transform.rotation.eulerAngles; }
		}
	}
	
	public List<AttachPoint> attachments;
	
	private bool m_initialized = false;
	private Dictionary<EquipmentSlot, AttachPoint> m_attachPoints = new Dictionary<EquipmentSlot, AttachPoint>();
	private Dictionary<EquipmentSlot, AttachedItem> m_attachedItems = new Dictionary<EquipmentSlot, AttachedItem>();
	private Dictionary<ItemStat, float> m_statCache = null;

	private float m_affinityAttackBonus;
	private float m_affinityResistance;

	public float affinityAttackBonus { get { return m_affinityAttackBonus; } }
	public float affinityResistance { get { return m_affinityResistance; } }

	/// <summary>
	/// Init this instance.
	/// Call this before OR after Attach(), whichever comes first
	/// </summary>
	private void Initialize()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		
		m_attachedItems.Clear();

		RefreshAttachPoints();
	}

	/// <summary>
	/// Looks up the weapon attach points among the children of this GameObject.
	/// </summary>
	private void RefreshAttachPoints()
	{
		m_attachPoints.Clear();

		if (attachments == null)
		{
			return;
		}

		foreach (AttachPoint point in attachments)
		{
			// Only weapons attach to body parts
			if (point.equipmentSlot != EquipmentSlot.Weapon)
			{
				continue;
			}

			Transform overrideTransform = null;
			if (point.overrideAttachPointName != string.Empty)
			{
				overrideTransform = TransformUtil.FindInChildren(gameObject.transform, point.overrideAttachPointName);
				if (overrideTransform != null)
				{
					point.attachPoint = overrideTransform.gameObject;
				}
			}

			if (overrideTransform == null)
			{
				Transform bindTransform = TransformUtil.FindInChildren(gameObject.transform, "Bind_RightHandIndex1");
				if (bindTransform != null)
				{
					point.attachPoint = bindTransform.gameObject;
				}
				else
				{
					Transform mixamoTransform = TransformUtil.FindInChildren(gameObject.transform, "mixamorig:RightHandIndex1");
					if (mixamoTransform != null)
					{
						point.attachPoint = mixamoTransform.gameObject;
					}
				}
			}

			if (point.attachPoint)
			{
				m_attachPoints[point.equipmentSlot] = point;
			}
			else
			{
				Debug.LogWarning("Did not find attaching point for " + gameObject);
			}
		}
	}
	
	/// <summary>
	/// Attaches an equipment item after searching this GameObject for the appropiate attachment point from the AttachOints config (dictionary that must be set in the inspector).
	/// If an equipment is already attached for the appropiate attach point slot, it will remove it first.
	/// </summary>
	/// <returns>If the attach was a success.</returns>
	/// <param name="equipment">If set to <c>true</c> equipment.</param>
	/// <param name="callback">An action with the following parameters: EquipmentSlot, GameObject,bool - success or failure</param>
	public GameObject Attach(EquipmentSlot equipmentSlot, EquipmentItemModel equipmentModel, EquipmentCallback callback = null)
	{
		Initialize();
		
		GameObject attachedItem = null;
		AttachPoint attachPoint = null;

		// Weapon need to be cached for stats to work properly (the attach point affects the parent transform and thus, rotation and scale).
		bool isWeapon = equipmentSlot == EquipmentSlot.Weapon;

		if (isWeapon) m_attachPoints.TryGetValue(equipmentSlot, out attachPoint);
		
		if (!isWeapon || attachPoint != null)
		{
			GameObject equipmentObject = ItemUtil.InstantiateItem(equipmentModel);
			if (equipmentObject)
			{
				attachedItem = equipmentObject;

				Equipment equipment = GameObjectUtil.GetComponent<Equipment>(equipmentObject, true);
				if (equipment)
				{
					RemoveAttachedItem(equipmentSlot);
					
					if (isWeapon)
					{
						equipmentObject.transform.parent = attachPoint.attachPoint.transform;
    					equipmentObject.transform.localPosition = Vector3.zero;
						
						Vector3 rot = attachPoint.attachPoint.transform.rotation.eulerAngles;
						rot += attachPoint.rotationOffset;

						equipmentObject.transform.rotation = Quaternion.Euler(rot);
					}
					else
					{
						// Otherwise, attach to the actor but set to false to avoid modifying our stats pre-cache
						// NOTE: Could set attachPoint.rotationOffset default to Vector.zero for non-weapons...
						// ...and have rotation transformation here. Think this is what was intended originally.
						equipmentObject.transform.parent = this.gameObject.transform;
					   	equipmentObject.transform.position = this.gameObject.transform.position;
						equipmentObject.SetActive(false);
					}

					AttachedItem attachedEquipment = new AttachedItem();
					attachedEquipment.attachPoint = attachPoint;
					attachedEquipment.item = equipmentObject;
					
					m_attachedItems[equipmentSlot] = attachedEquipment;

					UpdateStatCache();

					if (callback != null) callback(equipmentSlot, equipmentObject, true);

					if (equipment != null)
					{
						equipment.OnAttach(gameObject);
					}
				}
				else
				{
					GameObject.Destroy(equipmentObject);
					if (callback != null) callback(equipmentSlot, null, false);
					Debug.LogWarning("Attempted to attach " + equipmentModel.name +
					                " but the item does not have an Equipment (or Equipment sub-class) component.");
					return null;
				}
			}
			else
			{
				if (callback != null) callback(equipmentSlot, null, false);
				Debug.LogWarning("Attempted to attach " + equipmentModel.name +
				                " but the resource could not be found.");
				return null;
			}
		}
		else
		{
			if (callback != null) callback(equipmentSlot, null, false);
			Debug.LogWarning("Attempted to attach " + equipmentModel.name +
			                " but this object doesn't have an attach point for the slot " + equipmentSlot);
			return null;
		}

		return attachedItem;
	}
	
	/// <summary>
	/// Gets the GameObject for the currently attached item at the attach point for a specific EquipmentSlot
	/// </summary>
	/// <returns>GameObject attached equipment</returns>
	/// <param name="equipmentSlot">Equipment slot</param>
	public GameObject GetAttachedItem(EquipmentSlot equipmentSlot)
	{
		GameObject obj = null;
		
		if (m_attachedItems.ContainsKey(equipmentSlot))
		{
			obj = m_attachedItems[equipmentSlot].item;
		}

		return obj;
	}
	
	/// <summary>
	/// Removes the item that is currently attached to the attach point for a specific EquipmentSlot
	/// </summary>
	/// <param name="equipmentSlot">Equipment slot</param>
	private void RemoveAttachedItem(EquipmentSlot equipmentSlot)
	{
		if (m_attachedItems.ContainsKey(equipmentSlot))
		{
			AttachedItem attachedItem = m_attachedItems[equipmentSlot];
			attachedItem.item.SetActive(false);
			
			GameObject.Destroy(attachedItem.item);
			
			m_attachedItems.Remove(equipmentSlot);
		}

		UpdateStatCache();
	}
	
	private void UpdateStatCache()
	{
		m_statCache = new Dictionary<ItemStat, float>();

		foreach(ItemStat stat in System.Enum.GetValues(typeof(ItemStat)))
		{
			m_statCache[stat] = GetStatValueFromEquipment(stat);
		}

		UnitStats stats = GetComponent<UnitStats>();
		if (stats != null) {
			
			string[] unitSchools = ItemUtil.GetItemSchools(stats.model.name);
			
			//Calculate the bonuses
			m_affinityAttackBonus = CalculateAffinityAttackBonuses(unitSchools);
			m_affinityResistance = CalculateAffinityResistances(unitSchools);
		}
	}

	public float GetCachedStatValueFromEquipment(ItemStat itemStat)
	{
		if (m_statCache == null)
		{
			UpdateStatCache();
		}

		return m_statCache[itemStat];
	}

	public float CalculateAffinityAttackBonuses(string[] unitSchools) {
		// Sanity check
		if (unitSchools == null)  return 0;
		
		// Get the ExperientialItemsConfig so we know how much damage to apply to units with the specified schools
		ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
		
		// Iterate over each equipped item
		foreach (EquipmentSlot slot in m_attachedItems.Keys)
		{
			// Only count the weapon
			if (slot != EquipmentSlot.Weapon)  continue;
			
			AttachedItem attachedItem = m_attachedItems[slot];
			EquipmentStats equipmentStats = ItemUtil.GetItemStats(attachedItem.item, true) as EquipmentStats;
			
			// Make sure this item has stats
			if (equipmentStats == null)  continue;

			//optimize getting our schools with a dictionary lookup 
			string[] equipmentSchools = ItemUtil.GetItemSchools(equipmentStats.model.name); 

			// Make sure there are schools
			if (equipmentSchools == null)  continue;
			
			// Iterate over each school to determine how much to bump the parameter damage by
			foreach (string equipmentSchool in equipmentSchools)
			{
				foreach (string unitSchool in unitSchools)
				{
					if (unitSchool == equipmentSchool)
					{
						return config.schoolWeaponDamageMultiplier;
					}
				}
			}
		}
		
		// No bonus dealt
		return 0f;
	}
	
	public float CalculateAffinityResistances(string[] unitSchools) {
		// Sanity check
		if (unitSchools == null)  return 0;

		// Let's calculate how much resistance we've gained
		float resistance = 0;
		
		// Get the ExperientialItemsConfig so we know how much damage to apply to units with the specified schools
		ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
		
		// Iterate over each equipped item
		foreach (EquipmentSlot slot in m_attachedItems.Keys)
		{
			// Only count the relevant resist slots
			if (slot != EquipmentSlot.LeftRing && slot != EquipmentSlot.RightRing && slot != EquipmentSlot.Amulet)  continue;
			
			AttachedItem attachedItem = m_attachedItems[slot];
			EquipmentStats equipmentStats = ItemUtil.GetItemStats(attachedItem.item, true) as EquipmentStats;
			
			// Make sure this item has stats
			if (equipmentStats == null)  continue;
			
			//optimize getting our schools with a dictionary lookup 
			string[] equipmentSchools = ItemUtil.GetItemSchools(equipmentStats.model.name); 
			
			// Make sure there are schools
			if (equipmentSchools == null)  continue;
			
			// Iterate over each school to determine how much to bump the parameter damage by
			foreach (string equipmentSchool in equipmentSchools)
			{
				bool affinity = false;
				foreach (string unitSchool in unitSchools)
				{
					if (unitSchool == equipmentSchool)
					{
						affinity = true;
						break;
					}
				}
				
				// We're done if there isn't an affinity
				if (!affinity)  continue;
				
				// Figure out how much damage to bump by
				if (slot == EquipmentSlot.Amulet)  resistance += config.schoolAmuletResistanceMultiplier;
				else if (slot == EquipmentSlot.LeftRing)  resistance += config.schoolRingResistanceMultiplier;
				else if (slot == EquipmentSlot.RightRing)  resistance += config.schoolRingResistanceMultiplier;
				
				// We've applied an affinity, so break out of the loop
				break;
			}
		}
		
		return resistance;
	}
	
	/// <summary>
	/// Get the stat value from equipment, UnitStats do not matter for this score.
	/// </summary>
	/// <returns>The stat value from equipment.</returns>
	/// <param name="itemStat">Item stat.</param>
	private float GetStatValueFromEquipment(ItemStat itemStat)
	{
		float totalStat = 0;

		foreach(EquipmentSlot slot in m_attachedItems.Keys)
		{
			AttachedItem attachedItem = m_attachedItems[slot];
			EquipmentStats equipmentStats = ItemUtil.GetItemStats(attachedItem.item, true) as EquipmentStats;

			if (equipmentStats != null)
			{
				object fieldValue = ReflectionUtil.GetFieldOrPropertyValue(equipmentStats, itemStat.ToString(), true);

				if (fieldValue != null)
				{
					totalStat += (float)fieldValue;
				}
			}
		}

		return totalStat;
	}
}
