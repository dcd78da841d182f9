/*
 * A serializable guild member record whose CompareTo sorts by role descending, then level
 * descending, then username ascending.
 */
using System;
using Jallatro.Constants;

namespace Jallatro.Data.Models
{
    [Serializable]
    public class GuildMemberModel : IComparable
    {
        public string objectId;
        public string guildObjectId;
        public string userObjectId;
        public GuildMemberRole role;
        public string username;
        public int level;

        public override string ToString()
        {
            return GetType().Name + "(objectId=" + objectId + ", name=" + username + ", role=" + role.ToString() + ")";
        }

        public virtual int CompareTo(object obj)
        {
            // Objects that are not a GuildMemberModel, including null, compare as equal.
            int result = 0;
            GuildMemberModel other = obj as GuildMemberModel;
            if (other != null)
            {
                // Negating reverses the order, so the larger role value and the higher level come
                // first. For example, two members of the same role at levels 30 and 12 put the
                // level-30 member first.
                result = -role.CompareTo(other.role);
                if (result == 0)
                {
                    result = -level.CompareTo(other.level);
                }
                if (result == 0 && username != null)
                {
                    result = username.CompareTo(other.username);
                }
            }
            return result;
        }
    }
}
