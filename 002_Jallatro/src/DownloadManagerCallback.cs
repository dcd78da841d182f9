/// <summary>
/// Callback reporting two flags to its caller: success and needsUpdate.
/// </summary>
public delegate void DownloadManagerCallback(bool success, bool needsUpdate);
