/*
 * Result of testing a triangle against a plane: front, back or split.
 */
namespace NobleMuffins.MuffinSlicer
{
	public enum PlaneTriResult
	{
		PTR_FRONT,
		PTR_BACK,
		PTR_SPLIT
	}
}
