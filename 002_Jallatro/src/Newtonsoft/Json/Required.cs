/*
 * Requiredness levels, from Default at 0 through AllowNull to Always at 2.
 */
namespace Newtonsoft.Json
{
	public enum Required
	{
		Default,
		AllowNull,
		Always
	}
}
