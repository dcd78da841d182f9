/*
 * Config contract with one method, segments, which returns integer keys mapped to integer values.
 */
using System.Collections.Generic;

namespace Jallatro.Data.Config
{
    public interface CostInterpolationInterface
    {
        Dictionary<int, int> segments();
    }
}
