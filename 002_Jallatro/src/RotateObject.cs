/*
 * Spins the object every frame by a fixed angle per axis plus a random extra angle that is
 * re-rolled on a timer. Start applies one rotation, arms the timer and picks the first random
 * extras. Rotate counts the shared timer down with frame time. When the timer crosses zero, Rotate
 * zeroes the extras and uses Invoke to call ChooseNewRandomRotations after a random pause, which
 * re-arms the timer. If ApplyEveryFrame is false, the component destroys itself, so only the
 * rotation from Start is applied.
 */
using UnityEngine;
public class RotateObject : MonoBehaviour {
	public float xRotation = 1.0F;
	public float yRotation = 0.0F;
	public float zRotation = 0.0F;
	public float xRandomRotation = 0.0F;
	public float yRandomRotation = 0.0F;
	public float zRandomRotation = 0.0F;
	public float frequencyToUpdateRandomness = 0.0F;
	public float randomAdditionToUpdateFrequency = 0.0F;
	public float randomPauseBetweenUpdates = 0.0F;
	public bool xRandomForceSign = true;
	public bool yRandomForceSign = true;
	public bool zRandomForceSign = true;
	public bool UseWorldSpace = true;
	public bool ApplyEveryFrame = true;
	public bool forceLocalScaleToUnitVector = false;
	
	private float timeTillNextRandomnessUpdate;
	private float xRandomRotationSelected;
	private float yRandomRotationSelected;
	private float zRandomRotationSelected;
	
	void Start() {
		Rotate();
		if (!ApplyEveryFrame) {
			Destroy(this);
		}
		// Example: frequency 2 and random addition 1 give a first wait between 2 and 3 seconds.
		if (frequencyToUpdateRandomness >= 0) {
			timeTillNextRandomnessUpdate = frequencyToUpdateRandomness + GetFrequencyDelay();
		}
		ChooseNewRandomRotations();
	}

	void Update () {
		if (ApplyEveryFrame) {
			Rotate();
		}
	}
	
	private float GetFrequencyDelay() {
		return Random.value*randomAdditionToUpdateFrequency;
	}
	
	private void Rotate() {
		// A negative timer is not counted down, so the extras stay as they are until
		// ChooseNewRandomRotations resets the timer.
		if (timeTillNextRandomnessUpdate >= 0) {
			timeTillNextRandomnessUpdate -= Time.deltaTime;
			if (timeTillNextRandomnessUpdate < 0) {
				xRandomRotationSelected = 0.0F;
				yRandomRotationSelected = 0.0F;
				zRandomRotationSelected = 0.0F;
				Invoke("ChooseNewRandomRotations", Random.value*randomPauseBetweenUpdates);
			}
		}
		if (forceLocalScaleToUnitVector) {
			transform.localScale = new Vector3(1,1,1);
		}
		// Angles are in degrees per call and are not scaled by deltaTime.
		transform.Rotate(xRotation+xRandomRotationSelected, yRotation+yRandomRotationSelected, zRotation+zRandomRotationSelected, 
					 (UseWorldSpace ? Space.World : Space.Self));
	}
	
	private void ChooseNewRandomRotations() {
		timeTillNextRandomnessUpdate = frequencyToUpdateRandomness + GetFrequencyDelay();
		// The extra has a magnitude up to |xRandomRotation|, and its sign comes from the setting
		// or a coin flip. For example, -4 with a forced sign gives a value in [-4, 0].
		xRandomRotationSelected = Random.Range(0.0F,Mathf.Abs(xRandomRotation));
		xRandomRotationSelected *= xRandomForceSign ? Mathf.Sign(xRandomRotation) : GetRandomSign();
		yRandomRotationSelected = Random.Range(0.0F,Mathf.Abs(yRandomRotation));
		yRandomRotationSelected *= yRandomForceSign ? Mathf.Sign(yRandomRotation) : GetRandomSign();
		zRandomRotationSelected = Random.Range(0.0F,Mathf.Abs(zRandomRotation));
		zRandomRotationSelected *= zRandomForceSign ? Mathf.Sign(zRandomRotation) : GetRandomSign();
	}
	
	private float GetRandomSign() {
		if (Random.value < 0.5F) {
			return -1;
		} else {
			return 1;
		}
	}
}
