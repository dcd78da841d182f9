/*
 * Shared gameplay numbers: gravity of 9.8 downward on Y, ten levels per rank, five ranks.
 */
using UnityEngine;

namespace Jallatro.Constants
{
	public class GameConstants
	{
		public static Vector3 Gravity = new Vector3(0f, -9.8f, 0f);
		public const int LEVELS_PER_RANK = 10;
		public const int MAX_RANK = 5;
		public const bool DEFAULT_MUTE = false;
	}
}
