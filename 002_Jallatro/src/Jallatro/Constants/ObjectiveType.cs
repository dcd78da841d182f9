/*
 * Two lowercase string constants, "lifetime" and "trigger", for objective kinds.
 */
namespace Jallatro.Constants
{
	public class ObjectiveType
	{
		public const string LIFETIME = "lifetime";
		public const string TRIGGER = "trigger";
	}
}
