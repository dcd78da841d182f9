using System.Collections.Generic;
using Jallatro;
using Jallatro.Helpers;
using UnityEngine;

/// <summary>
/// Used to display an indicator icon when a resource is able to be collected, this indicator also contains
/// sending the collect request to the server when it is tapped.
/// </summary>
public class HarvestIndicator : MonoBehaviour
{
	// assets
	public GameObject GoldFBX;
	public Material GoldMaterial;
	public GameObject GoldFountain;
	public GameObject WoodFBX;
	public GameObject WoodFountain;
	public GameObject StoneFBX;
	public GameObject StoneFountain;
	public GameObject EssenceFBX;
	public GameObject EssenceFountain;
	
	// passed refs
	private HarvestableObjectBehaviour m_harvestableComponent;

	// internal variables
	private GameObject m_indicator;
	private GameObject m_fountain;
	private Material m_preferredMaterial;

	// animation
	private Vector3 m_defaultScale = Vector3.one * 3;
	private float m_bounceSpeed = 1.1f;
	private float m_rotationSpeed = 0.8f;
	
	// resource color settings
	private Color m_textColor = Color.white;
	private static Dictionary<string, int> kOffsetForType;

	// <summary>
	// Overrides the Update method for this behaviour and allows us to rotate the indicator.
	// </summary>
	protected void Update()
	{
		if (m_indicator)
		{
			transform.Rotate(0, 360 * Time.deltaTime * m_rotationSpeed, 0);
		}
	}
	
	// <summary>
	// Simple tap is hit when the indicator is tapped. Perform the collection against
    // the server.
	// </summary>
	public void OnSimpleTap()
	{
		m_harvestableComponent.Harvest();
	}

	/// <summary>
	/// Populate the indicator with appropriate values based on the type of resource we are collecting.
	/// </summary>
	/// <param name="harvestableComponent"/>
	public void Populate(HarvestableObjectBehaviour harvestableComponent)
	{
		m_harvestableComponent = harvestableComponent;

		transform.parent = m_harvestableComponent.gameObject.transform;
		transform.localPosition = Vector3.zero;

		switch (m_harvestableComponent.Type)
		{
			case "Gold":
				m_indicator = GoldFBX;
				m_fountain = GoldFountain;
				m_preferredMaterial = GoldMaterial;
				m_textColor = Color.yellow;
				break;
			case "Wood":
				m_indicator = WoodFBX;
				m_fountain = WoodFountain;
				m_textColor = Color.green;
				break;
			case "Stone":
				m_indicator = StoneFBX;
				m_fountain = StoneFountain;
				m_textColor = new Color(0.6f, 0.6f, 0.6f, 1f);
				break;
			case "Essence":
				m_indicator = EssenceFBX;
				m_fountain = EssenceFountain;
				m_textColor = Color.magenta;
				break;
		}

		m_indicator = Instantiate(m_indicator, m_harvestableComponent.transform.position, Quaternion.identity) as GameObject;
		m_indicator.transform.parent = transform;
		m_indicator.transform.localPosition = Vector3.zero;
		m_indicator.transform.localScale = Vector3.zero;

		if (m_preferredMaterial != null)
		{
			m_indicator.GetComponent<Renderer>().material = m_preferredMaterial;
		}
		
		var meshFilter = m_indicator.GetComponentInChildren<MeshFilter>();
		if (meshFilter)
		{
			BoxCollider newBoxCollider = m_indicator.AddComponent<BoxCollider>();
			Bounds calculatedBounds = new Bounds(Vector3.zero, Vector3.zero);
			calculatedBounds.Encapsulate(meshFilter.sharedMesh.bounds);
			newBoxCollider.size = calculatedBounds.size * 1.5f;
			newBoxCollider.center = calculatedBounds.center;
		}
		else
		{
			Debug.LogWarning("Didn't add a collider because MeshFilter could not be found on the indicator.");
		}

		PopIn();
	}

	/// <summary>
	/// A successful collection of the given resource amount is returned from 
	/// the server. Update the UI to reflect the success.
	/// </summary>
	/// <param name="amount">Amount collected.</param>
	public void Collect(int amount)
	{
		WorldTextEntry worldTextEntry = new WorldTextEntry(new Vector3(0.0f, 1f, 0.0f), 4.5f, 1f, 1.5f);
		worldTextEntry.message = "+" + string.Format("{0:n0}", amount);
		worldTextEntry.color = m_textColor;
		worldTextEntry.target = m_harvestableComponent.gameObject;
		MonoBehaviourSingleton<WorldTextManager>.instance.AddMessage(worldTextEntry);


		// add the Y Offset to the collection animation 
		// otherwise it does overlap the Unit
		m_fountain = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(m_fountain, m_harvestableComponent.transform.position + new Vector3(0, 0.5f, 0), Quaternion.Euler(-90, 0, 0));
		var particles = m_fountain.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles)
			particle.playbackSpeed = 1f;
		
		MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(m_fountain, 4f);
	}
	
	/// <summary>
	/// Vault or storage amount is full.
	/// </summary>
	public void ShowFull()
	{
		WorldTextEntry worldTextEntry = new WorldTextEntry(new Vector3(0.0f, 1f, 0.0f), 3.5f, 1f, 1.5f);
		worldTextEntry.message = LocalizationHelper.Instance.GetPrefixedText("StorageFull", "WorldText_");
		worldTextEntry.color = Color.red;
		worldTextEntry.target = m_harvestableComponent.gameObject;
		MonoBehaviourSingleton<WorldTextManager>.instance.AddMessage(worldTextEntry);
	}

	/// <summary>
	/// Animate for popping in resource icon to get user attention.
	/// </summary>
	private void PopIn()
	{
		LeanTween.moveLocalY(gameObject, 11.0f, 0.3f);

		LeanTween.scale(m_indicator, m_defaultScale * 1.5f, 0.3f);

		LeanTween.delayedCall(gameObject, 0.3f, PopDown); 
	}

	/// <summary>
	/// Animate for popping down into idle animation.
	/// </summary>
	private void PopDown()
	{
		LeanTween.moveLocalY(gameObject,10.0f, 0.1f);

		LeanTween.scale(m_indicator, m_defaultScale, 0.1f);

		LeanTween.delayedCall(gameObject, 0.1f, ShowComplete);
	}

	/// <summary>
	/// Show feedback for resource being available for collection by the user.
	/// </summary>
	private void ShowComplete()
	{
		AnimateUpAndDown();
	}

	/// <summary>
	/// Animate for up and down bounce animation.
	/// </summary>
	private void AnimateUpAndDown()
	{
		LeanTween.moveLocalY(m_indicator, 0.75f, m_bounceSpeed).setLoopPingPong().setRepeat(-1);
	}
}
