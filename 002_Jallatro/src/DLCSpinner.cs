/*
 * Hides its own GameObject whenever enabled, so the spinner never stays visible.
 */
using UnityEngine;

public class DLCSpinner : MonoBehaviour {
	public void OnEnable() {
		gameObject.SetActive (false);
	}
}
