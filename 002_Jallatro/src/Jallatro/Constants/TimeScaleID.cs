/*
 * Static string fields, not const, so they cannot serve as switch case labels; each value equals
 * its name.
 */
namespace Jallatro.Constants
{
	public class TimeScaleID
	{
		public static string AUTO_PILOT = "AUTO_PILOT";
		public static string FTUE = "FTUE";
		public static string PAUSE_GAME = "PAUSE_GAME";
		public static string SWAP_HERO = "SWAP_HERO";
		public static string END_BATTLE = "END_BATTLE";
		public static string LOOT_REVEAL = "LOOT_REVEAL";
	}
}
