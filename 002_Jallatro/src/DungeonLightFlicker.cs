/*
 * Makes a light flicker. On a randomised timer it picks a new base intensity, and every frame it
 * eases the light toward a target that wanders around that base.
 */
using UnityEngine;

public class DungeonLightFlicker : MonoBehaviour 
{
	public float timeBetweenIntensityChanges = 1.0F;
	public float timeBetweenIntensityChangesRandomPadding = 1.0F;
	public float minimumIntensity = 1.0F;
	public float maximumIntensity = 8.0F;
	public float intensityVariance = 2.0F;
	public float varianceSpeed = 2.0F;
	
	private float m_intensityTarget;
	private float m_intensityBase;
	private Light m_light;
	
	void Start ()
    {
		m_light = GetComponent<Light>();
		// Without a Light the component logs an error and removes itself, so Update never runs
		// against a missing light.
		if(!m_light)
        {
			Debug.LogError("Requires a light to function");
			Destroy(this);
			return;
		}
		m_intensityTarget = m_light.intensity;
		m_intensityBase = m_light.intensity;
		ScheduleIntensityChange();
	}
	
	private void ScheduleIntensityChange()
    {
		float padding = Random.Range(0.0F,timeBetweenIntensityChangesRandomPadding);
		// The delay is the fixed interval plus a random pad, for example 1 + 0.4 = 1.4 seconds.
		// ChangeIntensity calls this again, which keeps the chain going.
		Invoke("ChangeIntensity", timeBetweenIntensityChanges + padding);
	}
	
	private void ChangeIntensity()
    {
        LeanTween.cancel(gameObject);
        
		float randomIntensity = Random.Range(minimumIntensity, maximumIntensity);
		m_intensityBase = randomIntensity;
		m_intensityTarget = m_intensityBase;
		ScheduleIntensityChange();
	}
	
	// Update is called once per frame
	void Update ()
    {
		// A new target, the base plus or minus up to intensityVariance, is drawn only once the
		// light has nearly reached the current one.
		if (Mathf.Approximately(m_light.intensity, m_intensityTarget))
        {
			float randomVariance = Random.Range(-intensityVariance, intensityVariance);
			m_intensityTarget = m_intensityBase + randomVariance;
		}
		
		{
			// Each frame closes varianceSpeed * deltaTime of the remaining gap, for example 2 *
			// 0.016 = 3.2 percent.
			m_light.intensity = Mathf.Lerp(m_light.intensity, m_intensityTarget, varianceSpeed * Time.deltaTime);
		}
	}
}
