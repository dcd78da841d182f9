/*
 * Holds per-boss scale and unscaled head size values as inspector data.
 */
using UnityEngine;

public class SpecificBossScale : MonoBehaviour {

	public float bossScale = 1.58f;
	public float unscaledHeadSizeY = 1.44f; 
	public float unscaledHeadSizeXZ = 1.44f; 
}
