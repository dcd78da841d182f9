/*
 * Shatters a sliceable object on first trigger contact and triples its drag.
 */
using UnityEngine;

public class Shrapnel : MonoBehaviour {

	public Shrapnel() {

	}
		

	void OnTriggerEnter(Collider other){
	
		Sliceable sliceable = other.gameObject.GetComponent<Sliceable>();
		if(sliceable != null){
			
			// Disabling the collider limits each piece to one shatter.
			GetComponent<Collider>().enabled = false;
			SlicedHandler slicableSlicedHandler = other.gameObject.GetComponent<SlicedHandler>();
			slicableSlicedHandler.Drag = slicableSlicedHandler.Drag * 3.0f;
			TurboSlice.instance.shatter(other.gameObject, 2);
		}
	}
}
