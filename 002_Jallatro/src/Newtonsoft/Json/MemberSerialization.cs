/*
 * Member selection mode, with OptOut as the zero default and OptIn as the alternative.
 */
namespace Newtonsoft.Json
{
	public enum MemberSerialization
	{
		OptOut,
		OptIn
	}
}
