/*
 * On start, turns the object about world up by 0, 90, 180 or 270 degrees, picked by a
 * position-seeded generator, so equal positions turn alike.
 */
using UnityEngine;

public class RandomCardinalRotation : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Rotate();
	}
	
	void Rotate() {
		int seed = (int)(transform.position.x * 123 + transform.position.z);
		System.Random random = new System.Random(seed);
		int[] options = {0,90,180,270};
		int rand = (int)( random.NextDouble() * options.Length);
		transform.RotateAround(transform.position, Vector3.up,  options[rand]);
	}
}
