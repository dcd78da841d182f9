/*
 * Lowercase string keys, each value the lowercase form of its constant name.
 */
namespace Jallatro.Constants
{
	public class ObjectiveKey
	{
		public const string TYPE = "type";
		public const string STAT = "stat";
		public const string COUNT = "count";
	}
}
