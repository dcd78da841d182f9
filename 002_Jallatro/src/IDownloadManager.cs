/*
 * Contract for a bundle downloader: config state, bundle listings, progress, starting a download
 * and per-bundle WWW access.
 */
using UnityEngine;

public interface IDownloadManager
{
	bool ConfigLoaded { get; }

	string[] BundlesInBuild { get; }

	string[] GetBundleAssets(string bundleName);

	float ProgressOfBundles(string[] bundlefiles);

	void StartDownload(string url);

	WWW GetWWW(string bundleName);
}
