/*
 * Timing constants of the UI panels.
 */
namespace Jallatro
{
	public class Constant
	{
		/// <summary>
		/// Seconds between the refreshes of a HUD panel's timer.
		/// </summary>
		public const float kRefreshRate1Sec = 1f;
	}
}
