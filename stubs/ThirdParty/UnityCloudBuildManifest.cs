// Stand-in for Unity Cloud Build's manifest class: reads Resources "UnityCloudBuildManifest.json"; null when there is none.
using Newtonsoft.Json;
using UnityEngine;

public class UnityCloudBuildManifest
{
    public string projectId;
    public string buildNumber;
    public string unityVersion;

    public static UnityCloudBuildManifest GetLocalManifest()
    {
        TextAsset manifest = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
        return manifest == null ? null : JsonConvert.DeserializeObject<UnityCloudBuildManifest>(manifest.text);
    }
}
