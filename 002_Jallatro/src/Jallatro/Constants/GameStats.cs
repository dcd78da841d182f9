/*
 * Three string keys, each value identical to its constant's name.
 */
namespace Jallatro.Constants
{
	public class GameStats
	{
		public const string LOAD_STEP = "LOAD_STEP";
		public const string DIALOG_OPEN = "DIALOG_OPEN";
		public const string ASSAULT = "ASSAULT";
	}
}
