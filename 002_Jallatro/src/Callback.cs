/// <summary>
/// Parameterless void delegate usable as a general callback type.
/// </summary>
public delegate void Callback();
