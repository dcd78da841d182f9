/*
 * Lets a trail be cleared: Awake caches the TrailRenderer's time, and ResetTrail sets it to zero
 * for one frame and then restores the cached value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class TrailMetadata : MonoBehaviour {
	public float originalTrailTime = 0.0f;

	private void Awake() {
		Init();
	}

	private void Init() {
		TrailRenderer trail = GetComponent<TrailRenderer>();
		originalTrailTime = trail.time;
	}

	public void ResetTrail() {
		TrailRenderer trail = GetComponent<TrailRenderer>();
		StartCoroutine(DoResetTrail(trail));
	}

	private IEnumerator DoResetTrail(TrailRenderer trail) {
		float trailTime = originalTrailTime;
		trail.time = 0.0f;
		yield return 0;
		trail.time = trailTime;
	}
}
