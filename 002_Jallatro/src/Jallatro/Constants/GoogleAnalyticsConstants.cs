/*
 * Analytics names in the category / action / label form of Google Analytics. A harvest reports
 * its type as action and label ("Harvest Resource") and its context as the category ("City").
 */
namespace Jallatro.Constants
{
	public class GoogleAnalyticsConstants
	{
		public class CategoryValues
		{
			public const string City = "City";
		}

		public class EventActionValues
		{
			public const string Harvest = "Harvest";
		}

		public class LabelValues
		{
			public const string Resource = "Resource";
		}
	}
}
