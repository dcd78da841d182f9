/*
 * Declares the UserMetadataTimer type, which holds no members.
 */
namespace Jallatro.Constants
{
	public class UserMetadataTimer
	{
	}
}
