/*
 * Integer grid settings: step 10, size 31 along X and 25 along Z.
 */
namespace Jallatro.Constants
{
	public class GridSystemConstants
	{
		public const int GRID_STEP = 10;
		public const int GRID_SIZE_X = 31;
		public const int GRID_SIZE_Z = 25;
	}
}
