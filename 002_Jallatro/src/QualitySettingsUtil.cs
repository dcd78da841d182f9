/*
 * Applies a device quality setting. It sets the target frame rate, hides one named scene object on
 * Low, and selects the Unity quality level whose index equals the enum's value. The quality config
 * is loaded through GameConfigManager and kept in m_config.
 */
using UnityEngine;

public class QualitySettingsUtil
{
    private static QualitySettingsConfig m_config;

    public static void SetQualityIndex(QualitySettingsConfig.DeviceQuality deviceQuality)
    {
        // A city scene with no dialog open gets 24 fps whatever the quality. Otherwise Low and
        // Medium get 30 and anything else 60.
        if (GameHelper.IsCity() && DialogManager.instance != null && DialogManager.instance.currentDialog == null)
        {
            Application.targetFrameRate = 24;
        }
        else if (deviceQuality == QualitySettingsConfig.DeviceQuality.Low)
        {
            Application.targetFrameRate = 30;
        }
        else if (deviceQuality == QualitySettingsConfig.DeviceQuality.Medium)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }

        if (deviceQuality == QualitySettingsConfig.DeviceQuality.Low)
        {
            // GameObject.Find only returns active objects, so a later call after the object is
            // hidden finds nothing and skips it.
            GameObject lightKeyClouds = GameObject.Find("Light Key Clouds");
            if (lightKeyClouds)
            {
                lightKeyClouds.SetActive(false);
            }
        }

        // The cast assumes the enum's order matches the level order in the project's quality
        // settings.
        QualitySettings.SetQualityLevel((int)deviceQuality, true);
    }

    public static int GetQualityIndex(string checkName)
    {
        string[] names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++)
        {
            string name = names[i];
            if (name == checkName)
            {
                return i;
            }
        }
        // -1 when no level has that name.
        return -1;
    }

    public static QualitySettingsConfig GetQualitySettingsConfig(bool cached = false)
    {
        // Passing true forces a reload; otherwise the config is fetched only on first use.
        if (cached || m_config == null)
        {
            m_config = GameConfigManager.instance.GetGameConfig<QualitySettingsConfig>("quality", "quality_settings");
        }

        return m_config;
    }

    public static bool IsLowEndDevice()
    {
        QualitySettingsConfig config = GetQualitySettingsConfig();
        return IsLowEndDevice(config);
    }

    public static bool IsLowEndDevice(QualitySettingsConfig qualityConfig)
    {
        if (qualityConfig.GetCurrentDeviceQualitySetting() == QualitySettingsConfig.DeviceQuality.Low)
        {
            return true;
        }

        return false;
    }

    public static QualitySettingsConfig.DeviceQuality DetectQualitySettings()
    {
        QualitySettingsConfig qualityConfig = GetQualitySettingsConfig();
        QualitySettingsConfig.DeviceQuality deviceQuality = qualityConfig.GetCurrentDeviceQualitySetting();
        QualitySettingsUtil.SetQualityIndex(deviceQuality);
        return deviceQuality;
    }
}
