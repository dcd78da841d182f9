/*
 * Turns a unit into a fixed object at Start: it disables any Locomotion and Impact, stops Attack
 * from rotating it and turns off the Animator's root motion.
 */
using UnityEngine;

public class Stationary : MonoBehaviour 
{

	private void Start()
	{
		// Disable some stuff that shouldn't be enabled on stationary objects.

		Locomotion locomotion = GetComponent<Locomotion>();
		if(locomotion) {
			locomotion.enabled = false;
		}

		Attack attack = GetComponent<Attack>();
		if(attack) {
			attack.disableRotations = true;
		}

		Impact impact = GetComponent<Impact>();
		if(impact) {
			impact.enabled = false;
		}

		Animator animator = GetComponent<Animator>();
		if(animator) {
			animator.applyRootMotion = false;
		}
	}
}
