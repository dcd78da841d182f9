/*
 * Linear interpolation for level-based values: InterpolateIntArrays finds the segment of a
 * breakpoint table that contains x and passes its end points to InterpolateInts, which rounds the
 * result of InterpolateFloats up to an integer.
 */
using UnityEngine;

namespace Jallatro.Utils
{
	public class InterpolationUtil
	{
		public InterpolationUtil()
		{	
		}
		
		// Returns y for a given x based on a given line defined by (x0, y0) & (x1, y1).
		public static float InterpolateFloats(float x0, float x1, float y0, float y1, float x)
		{
			float y = 0f;

			// A zero-length or reversed segment returns y0 instead of dividing by zero; an x
			// outside [x0, x1] extrapolates along the line, so (0, 10, 0, 100, 15) gives 150.
			if (x1 > x0) 
			{
				y = (y1 - y0) / (x1 - x0) * (x - x0) + y0;
			}
			else
			{
				y = y0;
			}

			return y;
		}

		public static int InterpolateInts(int x0, int x1, int y0, int y1, int x)
		{
			// Rounds up, so (1, 3, 10, 15, 2) gives 12.5 and then 13.
			return Mathf.CeilToInt(InterpolateFloats(x0, x1, y0, y1, x));
		}
	
		public static int InterpolateIntArrays(int[] xs, int[] ys, int x)
		{
			int y = 0;

			// Returns 0 when either array is null, when ys is empty or when xs is empty.
			if (xs != null && ys != null && ys.Length > 0) 
			{
				// Handle case when xs.Length is 1.
				if (xs.Length == 1)
				{
					y = ys[0];
				}
				// If the xs array length is greater than 0
				else if (xs.Length > 0) 
				{
					int currentx = xs[0];
					int nextx = 0;
					int currenti = 0;

					// Expects xs in ascending order: it keeps the last index whose value is at
					// most x and stops at the first larger value. With xs {1, 5, 10}, ys {10, 20,
					// 40} and x = 7, it ends with currentx 5 and nextx 10 and interpolates between
					// 20 and 40 to get 28. With x = 12, nextx stays 0 and the result is 40.
					for (int i = 0; i < xs.Length; i++) 
					{
						int xval = xs[i];

						if (xval <= x) 
						{
							currenti = i;
							currentx = xval;
						} 
						else 
						{
							nextx = xval;
							break;
						}
					}
				
					if (nextx <= currentx) 
					{
						// Highest level reached and x is not less than it.
						y = currenti < ys.Length ? ys[currenti] : ys[ys.Length - 1];
					} 
					else 
					{
						// The y value for the upper end of the segment sits at the index after the
						// matched breakpoint.
						int nexti = currenti + 1;

						if (nexti < ys.Length)
						{
							int cury = ys[currenti];
							int nexty = ys[nexti];

							y = InterpolateInts(currentx, nextx, cury, nexty, x);
						}
						else
						{
							// Something went wrong in the parsing process.
							y = ys[ys.Length - 1];
						}
					}
				}
			}
			
			return y;
		}
      
	}
}
