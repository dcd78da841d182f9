using UnityEngine;
using System.Collections.Generic;

public class ColorAnimate : MonoBehaviour 
{
	#region internal variables
	
	// types of animation
	const string TYPE_PULSE = "pulse";
	const string TYPE_FLASH = "flash";
	
	// material types - for UnitToon shader
	const string MATERIAL_OUTLINE = "_OutlineColor";		// an overlay fill
	const string MATERIAL_ADD = "_AddColor";				// additive color effect
	const string MATERIAL_FILL = "_Color";					// fill color
	
	// priorities
	public const int PRIORITY_DEFAULT = 0;
	public const int PRIORITY_PREATTACK = 5;
	public const int PRIORITY_DAMAGED = 10;
	public const int PRIORITY_INVULNERABLE = 100;
	
	/// params for animating
	string m_animateType;
	Color m_animateColor;
	string m_animateMaterial;
	int m_animatePriority;
	float m_pulseInterval;
	float m_flashHold;
	float m_animateDuration;
	float m_animateTimeElapsed;
	
	bool m_isAnimating;
	
	/// original colors
	Renderer[] m_renderers;
	Dictionary<int, Color> m_originalColors;
	
	#endregion

	/// <summary>
	/// Reset all the values to default.
	/// </summary>
	void ResetValues()
	{
		m_animateType = TYPE_PULSE;
		m_animateColor = Color.clear;
		m_animateMaterial = MATERIAL_FILL;
		m_animatePriority = PRIORITY_DEFAULT;
		m_pulseInterval = 0.0f;
		m_flashHold = 0.0f;
		m_animateDuration = 0.0f;
		m_animateTimeElapsed = 0.0f;
		m_isAnimating = false;
	}
	
	void Awake()
	{
		this.ResetValues();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update() 
	{
		if(!m_isAnimating) 
			return;
		
		m_animateTimeElapsed += Time.deltaTime;
		
		if(m_renderers != null)
		{
			if(m_animateType == TYPE_PULSE)
			{
				this.UpdatePulse();
			}
			else if (m_animateType == TYPE_FLASH)
			{
				this.UpdateFlash();
			}
		}
		
		if(m_animateDuration > 0.0f && m_animateTimeElapsed >= m_animateDuration)
		{
			this.StopAll();
		}
	}
	
	/// <summary>
	/// Updates the color of the pulse.
	/// </summary>
	void UpdatePulse()
	{
		float t = Mathf.PingPong(m_animateTimeElapsed, m_pulseInterval) / m_pulseInterval;
		/// set all the renderers.
		foreach (Renderer r in m_renderers) 
		{
			if(r && r.material 
			   && r.material.HasProperty(m_animateMaterial) 
			   && m_originalColors.ContainsKey(r.gameObject.GetInstanceID())
			)
			{
				Color newColor = Color.Lerp(
					m_originalColors[r.gameObject.GetInstanceID()], 
					m_animateColor,
					t
				);	
				r.material.SetColor(m_animateMaterial, newColor);
			}
		}
	}

	/// <summary>
	/// Updates the color of the flash.
	/// </summary>
	void UpdateFlash()
	{
		float t = 0.0f;
		if(m_animateTimeElapsed > m_flashHold && m_animateDuration > 0.0f)
		{
			t = (m_animateTimeElapsed - m_flashHold) / (m_animateDuration - m_flashHold);
		}

		foreach (Renderer r in m_renderers) 
		{
			if(r && r.material 
			   && r.material.HasProperty(m_animateMaterial) 
			   && m_originalColors.ContainsKey(r.gameObject.GetInstanceID())
			   )
			{
				Color newColor = Color.Lerp(
					m_animateColor,
					m_originalColors[r.gameObject.GetInstanceID()], 
					t
				);	
				r.material.SetColor(m_animateMaterial, newColor);
			}
		}
	}
	
	/// <summary>
	/// Pulse the preattack animation.  This will pulse once, before an attack.  so
	/// we have an idea of where the character is going to be attacking at.
	/// </summary>
	public void PulsePreattack()
	{
		if(m_animatePriority > PRIORITY_PREATTACK) 
			return;
		
		if(m_isAnimating)
			StopAll();

		// this can be overriden.
		m_animateType = TYPE_PULSE;
		m_animateColor = Color.red;
		m_animateMaterial = MATERIAL_OUTLINE;
		m_animatePriority = PRIORITY_PREATTACK;
		m_pulseInterval = 0.2f;
		m_animateDuration = 0.4f;
		this.BackupRendererColors();		
		m_animateTimeElapsed = 0.0f;
		m_isAnimating = true;
		 
	}
	
	/// <summary>
	/// Flashs the damaged.  This happens when a character is damaged
	/// </summary>
	public void FlashDamaged()
	{
		if(m_animatePriority > PRIORITY_DAMAGED) 
			return;
		
		if(m_isAnimating)
			StopAll();
		
		m_animateType = TYPE_FLASH;
		m_animateColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		m_animateMaterial = MATERIAL_ADD;
		m_animatePriority = PRIORITY_DAMAGED;
		m_flashHold = 0.1f;
		m_animateDuration = 0.36f;
		
		this.BackupRendererColors();
		m_animateTimeElapsed = 0.0f;
		m_isAnimating = true;
	}
	
	/// <summary>
	/// This function pulses the invulnerable animation
	/// </summary>
	public void PulseInvulnerable()
	{
		if(m_animatePriority > PRIORITY_INVULNERABLE) 
			return;
		
		if(m_isAnimating)
			StopAll();

		// this can be overriden.
		m_animateType = TYPE_PULSE;
		m_animateColor = new Color(0.1f, 0.1f, 0.8f, 1.0f);
		m_animateMaterial = MATERIAL_ADD;
		m_animatePriority = PRIORITY_INVULNERABLE;
		m_pulseInterval = 0.1f;
		m_animateDuration = 0.0f;
		this.BackupRendererColors();		
		m_animateTimeElapsed = 0.0f;
		m_isAnimating = true;
	}
	
	/// <summary>
	/// Stops the animation that has the same priority.
	/// </summary>
	public void StopAnimation(int priority)
	{
		if(priority == m_animatePriority)
			StopAll();
	}

	/// <summary>
	/// Stops all the animation.
	/// </summary>
	void StopAll()
	{
		this.RestoreRendererColors();
		this.ResetValues();
	}
	
	void BackupRendererColors()
	{
		m_renderers = this.GetComponentsInChildren<Renderer>();
		
		if(m_renderers == null)
		{
			Debug.LogWarning("BackupRendererColors: unable to find any renderers.");
			return;
		}
		
		m_originalColors = new Dictionary<int, Color>();
		foreach(Renderer rendy in m_renderers)
		{
			if(rendy && rendy.material && rendy.material.HasProperty(m_animateMaterial))
			{
				m_originalColors[rendy.gameObject.GetInstanceID()] = rendy.material.GetColor(m_animateMaterial);
			}
		}
	}
	
	void RestoreRendererColors()
	{
		if(m_renderers == null)
		{
			Debug.LogWarning("RestoreRendererColors: no renderers defined.");
			return;
		}
		
		foreach(Renderer rendy in m_renderers)
		{
			if(rendy && rendy.material 
			   && rendy.material.HasProperty(m_animateMaterial)
			   && m_originalColors.ContainsKey(rendy.gameObject.GetInstanceID())
			   )
			{
				rendy.material.SetColor(m_animateMaterial, m_originalColors[rendy.gameObject.GetInstanceID()]);
			}
		}
	}
}
