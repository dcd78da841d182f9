/*
 * Exposes app and device identity values through one shared instance, with each value fetched on
 * first read and cached in a private field so later reads return the same string or dictionary.
 * The bundle values come from PlatformBindings, and the device values come from Unity's
 * SystemInfo. versionInfo combines the cached bundle version, the current platform name and the
 * DownloadManager's DLC version into one dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Helpers
{
	public class SystemInfoHelper {


		// +++ singleton +++

		private static readonly SystemInfoHelper m_instance = new SystemInfoHelper();
		public static SystemInfoHelper instance { get { return m_instance; } }

		// --- singleton ---


		// +++ public +++

		public string bundleIdentifier
		{
			get {
				// A null result from the bindings leaves the field null, so the bindings call is
				// repeated on the next read.
				if (m_bundleIdentifier == null) {
					m_bundleIdentifier = PlatformBindings.GetBundleIdentifier();
				}
				return m_bundleIdentifier;
			}
		}

		public string bundleVersion {
			get {
				if (m_bundleVersion == null) {
					m_bundleVersion = PlatformBindings.GetBundleVersion();
				}
				return m_bundleVersion;
			}
		}

		public string deviceUniqueIdentifier
		{
			get {
				if (m_deviceUniqueIdentifier == null) {
					// Prefixes Unity's device identifier with the first three letters of the
					// platform name in lower case, followed by a colon, so identifiers from
					// different platforms stay distinct.
					m_deviceUniqueIdentifier = platform.ToString().Substring(0, 3).ToLower() + ":" + SystemInfo.deviceUniqueIdentifier;
				}
				return m_deviceUniqueIdentifier;
			}
		}

		public RuntimePlatform platform
		{
			// Not cached: Application.platform is read on every access.
			get { return Application.platform; }
		}

		public Dictionary<string, string> systemInfo
		{
			get {
				if (m_systemInfo == null) {
					m_systemInfo = new Dictionary<string, string>()
					{
						{ "deviceModel", SystemInfo.deviceModel },
						{ "deviceType", SystemInfo.deviceType.ToString() },
						{ "operatingSystem", SystemInfo.operatingSystem },
					};
				}
				return m_systemInfo;
			}
		}

		public Dictionary<string, string> versionInfo
		{
			get {
				if (m_versionInfo == null) {
					m_versionInfo = new Dictionary<string, string>()
					{
						{ "bundleVersion", bundleVersion },
						{ "platform", platform.ToString() },
					};
					// DLCVersion is read once, on the first access, and that value is kept for the
					// rest of the run even if the download manager's version changes later.
					m_versionInfo.Add("dlcVersionInfo", MonoBehaviourSingleton<DownloadManager>.instance.DLCVersion);
				}
				return m_versionInfo;
			}
		}

		// --- public ---


		// +++ private +++

		private string m_bundleIdentifier = null;
		private string m_bundleVersion = null;
		private string m_deviceUniqueIdentifier = null;
		private Dictionary<string, string> m_systemInfo = null;
		private Dictionary<string, string> m_versionInfo = null;

		// --- private ---


	}
}
