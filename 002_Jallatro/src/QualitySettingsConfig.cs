/*
 * Picks a graphics tier for the running device from tables and memory thresholds filled in by
 * configuration. A model listed for the current platform gets its mapped tier directly; otherwise
 * an iOS device gets the configured iOS default and any other device is ranked by its video and
 * system memory.
 */
using System.Collections.Generic;
using UnityEngine;

//Configuration data for Quality Settings / Device detection
public class QualitySettingsConfig{

	public enum DeviceQuality {Low, Medium, High, VeryHigh};

	public int AndroidMinSystemMemoryDefault;
	public int AndroidMinVideoMemoryDefault;

	public int AndroidMinSystemMemoryMedium;
	public int AndroidMinVideoMemoryMedium;

	public DeviceQuality AndroidDefault;
	public DeviceQuality IPhonePlayerDefault;

	public Dictionary<string, DeviceQuality> Android = new Dictionary<string, DeviceQuality>();
	public Dictionary<string, DeviceQuality> IPhonePlayer = new Dictionary<string, DeviceQuality>();

	public QualitySettingsConfig()
	{

	}

	public DeviceQuality GetCurrentDeviceQualitySetting()
	{
		string deviceId = SystemInfo.deviceModel;

		// Models are matched exactly against SystemInfo.deviceModel, and a missing key falls
		// through rather than throwing.
		if (Application.platform == RuntimePlatform.Android && Android.ContainsKey(deviceId))
		{
			return Android[deviceId];
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer
		    && IPhonePlayer.ContainsKey(deviceId))
		{
			return IPhonePlayer[deviceId];
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return GetIOSDefault();
		}

		return GetAndroidDefault();
	}

	public DeviceQuality GetAndroidDefault()
	{
		// Both memory sizes, in MB, must reach a pair of minimums. For example, 3000 system and
		// 1500 video against default minimums of 2048/2048 fails on video, so the Medium pair is
		// tried next, then Low.
		if(SystemInfo.graphicsMemorySize >= AndroidMinVideoMemoryDefault
		   && SystemInfo.systemMemorySize >= AndroidMinSystemMemoryDefault)
		{
			return AndroidDefault;
		}
		else if(SystemInfo.graphicsMemorySize >= AndroidMinVideoMemoryMedium
		        && SystemInfo.systemMemorySize >= AndroidMinSystemMemoryMedium)
		{
			return QualitySettingsConfig.DeviceQuality.Medium;
		}
		else
		{
			return DeviceQuality.Low;
		}
	}

	public DeviceQuality GetIOSDefault()
	{
		return IPhonePlayerDefault;
	}
}
