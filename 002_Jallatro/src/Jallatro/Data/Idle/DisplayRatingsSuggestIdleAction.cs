/*
 * Idle action that shows the ratings suggestion dialog with its origin and rating config, passing
 * itself along. It never reports completion itself.
 */
using System;
using Jallatro.Constants;
using Jallatro.Data.Config;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayRatingsSuggestIdleAction : IdleAction
	{
		public string origin;
		public RatingConfig ratingConfig;

		public override void Execute() {
			RatingsSuggestDialog suggestDialog = DialogManager.instance.DisplayDialog<RatingsSuggestDialog>();
			suggestDialog.Populate(origin, ratingConfig, this);
		}
	}
}
