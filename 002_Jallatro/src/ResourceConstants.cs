/*
 * Resource names under the name the harvest code reads them by; the values are those of
 * ResourceType.
 */
public class ResourceConstants
{
	public class Values
	{
		public const string Gold = ResourceType.GOLD;
	}
}
