/*
 * String codes for prerequisite comparisons: equal, greater than, less than.
 */
namespace Jallatro.Constants
{
	public class PrerequisiteComparison
	{
		public const string EQUAL = "eq";
		public const string GREATER_THAN = "gt";
		public const string LESS_THAN = "lt";
	}
}
