/*
 * CamelCase string keys; RANGE holds "range", the same value as PrerequisiteType.RANGE, and TYPE
 * holds the same "type" as CTAKey and ObjectiveKey.
 */
namespace Jallatro.Constants
{
	public class PrerequisiteKey
	{
		public const string TYPE = "type";
		public const string DATE = "date";
		public const string COMPARISON = "comparison";
		public const string BOOL = "bool";
		public const string INT = "int";
		public const string STRING = "string";
		public const string LIST = "list";
		public const string METADATA_TIMER = "metadataTimer";
		public const string METADATA_FLAG = "metadataFlag";
		public const string RANGE = "range";
	}
}
