/*
 * Three camelCase string keys; TYPE shares its value with ObjectiveKey.TYPE and
 * PrerequisiteKey.TYPE.
 */
namespace Jallatro.Constants
{
	public class CTAKey
	{
		public const string TYPE = "type";
		public const string SELECT = "select";
		public const string LOC_KEY = "locKey";
	}
}
