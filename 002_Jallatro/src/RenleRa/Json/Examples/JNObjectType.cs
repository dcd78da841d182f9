
namespace RenleRa.Json.Examples
{
	/// <summary>
	/// A test object enumeration.
	/// </summary>
	public enum JNObjectType 
	{
		/// <summary>
		/// The base class.
		/// </summary>
		BaseClass,
		/// <summary>
		/// The subclass.
		/// </summary>
		SubClass
	}
}
