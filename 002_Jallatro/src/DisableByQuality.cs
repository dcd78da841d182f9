/*
 * Deactivates its GameObject on awake when the detected device quality equals qualityLevel.
 */
using UnityEngine;


public class DisableByQuality : MonoBehaviour
{

	public QualitySettingsConfig.DeviceQuality qualityLevel;

	void Awake()
	{
		var deviceQuality = QualitySettingsUtil.DetectQualitySettings();
		if(qualityLevel == deviceQuality)
		{
			gameObject.SetActive(false);
		}
	}
}
