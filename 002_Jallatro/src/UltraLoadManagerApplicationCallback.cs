/// <summary>
/// Parameterless void callback type, so any state it needs must come from its closure.
/// </summary>
public delegate void UltraLoadManagerApplicationCallback();
