/// <summary>
/// Callback whose only payload is one flag, updateRequired.
/// </summary>
public delegate void UltraAssetManagerDLCStatusCallback(bool updateRequired);
