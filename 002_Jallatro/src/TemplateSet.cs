/*
 * Applies the assigned template objects to this GameObject once in Start, through ItemUtil.
 */
using UnityEngine;

using Jallatro.Utils;


public class TemplateSet : MonoBehaviour
{


	public GameObject[] templates;

	//---------------
	// GameBehaviour
	//---------------

	void Start()
	{
		InitializeFromTemplates();
		// Removes only this component, not the GameObject, so the templates are applied a single
		// time.
		Destroy(this);
	}

	//---------------
	// Public
	//---------------
	
	public void InitializeFromTemplates()
	{
		if (templates != null)
		{
			ItemUtil.InitializeItemFromTemplates<Component>(gameObject, templates);
		}
	}

}
