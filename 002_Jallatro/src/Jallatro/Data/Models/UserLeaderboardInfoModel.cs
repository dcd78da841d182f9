/*
 * Adds a points value to the user info for leaderboard use.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserLeaderboardInfoModel: UserInfoModel
	{
		public int points;
	}
}
