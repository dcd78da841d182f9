/*
 * Empty MonoBehaviour that holds a unit icon reference, and its Start and Update do nothing.
 */
using UnityEngine;

public class AbilitySummaryGridItem : MonoBehaviour {
	public GameObject UnitIcon;

	void Start() {
	}

	void Update() {
	}
}
