/*
 * Pairs a Parse object ID with a username; both start null.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserModel
	{
		public string objectId;
		public string username;
	}
}
