/// <summary>
/// Three directions an action can take: center, right or left.
/// </summary>
public enum ActionDirection
{
	ActionCenter,
	ActionRight,
	ActionLeft
}
