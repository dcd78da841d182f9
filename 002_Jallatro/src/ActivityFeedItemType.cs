/// <summary>
/// Two kinds of activity feed entry: a battle or a gift.
/// </summary>
public enum ActivityFeedItemType
{
    Battle,
    Gift
}
