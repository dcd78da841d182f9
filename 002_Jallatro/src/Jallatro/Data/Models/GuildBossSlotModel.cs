/*
 * Per-slot settings for a guild boss lineup. Position defaults to -1 and each multiplier defaults
 * to 1.0.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildBossSlotModel
	{
		public int position = -1;

		public bool leader;

		public float sizeMultiplier = 1.0f;

		public float moveSpeedMultiplier = 1.0f;

		public float attackDamageMultiplier = 1.0f;

		public float hitPointsMultiplier = 1.0f;

		public bool disableDodge;

		public bool disableImpact;

		public GuildBossSlotModel() { }
	}
}
