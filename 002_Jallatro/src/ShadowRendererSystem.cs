/// <summary>
/// Shadow renderer choices, where None is the zero value that an unset field holds.
/// </summary>
public enum ShadowRendererSystem
{
	None,
	FastShadowRenderer,
	ShadowSimple
}
