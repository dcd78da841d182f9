/*
 * Holds one leaderboard row and sorts rows by rank, then by points.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class LeaderboardInfoModel: IComparable<LeaderboardInfoModel>
	{
		public int rank;
		public int points;
		public string name;
		public bool isSelected;
		
		public LeaderboardInfoModel()
		{
		}

		public LeaderboardInfoModel(int rank, int points, string name, bool isSelected)
		{
			this.rank = rank;
			this.points = points;
			this.name = name;
			this.isSelected = isSelected;
		}

		// Implements IComparable
		public int CompareTo(LeaderboardInfoModel obj)
		{
			// A null argument compares as equal. Example: two rows of rank 3 with 500 and 300
			// points give -1 for the 500 row, so it sorts first.
			int compareValue = 0;
			if (obj != null)
			{
				// Sort ascending by rank
				compareValue = rank.CompareTo(obj.rank);

				// Sort descending by points
				if (compareValue == 0)
				{
					compareValue = -(points.CompareTo(obj.points));
				}
			}
			return compareValue;
		}
	}
}
