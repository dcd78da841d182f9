/*
 * A serializable leaderboard row that sorts by ascending Rank, so rank 1 comes first; a null item
 * sorts before any row.
 */
using System;

namespace Jallatro.Data.Models
{
    [Serializable]
    public class LeaderboardItemModel : IComparable<LeaderboardItemModel>
    {
        public string ObjectId;
        public int Rank;
        public int PVPPoints;
        public string Username;
        public int PlayerLevel;

        public int CompareTo(LeaderboardItemModel compareItem)
        {
            if (compareItem == null)
            {
                return 1;
            }
            return Rank.CompareTo(compareItem.Rank);
        }
    }
}
