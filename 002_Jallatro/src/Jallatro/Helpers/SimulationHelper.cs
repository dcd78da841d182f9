using UnityEngine;

using Jallatro.Data;
using Jallatro.Data.Transactions;
using Jallatro.DataTransform;
using Jallatro.Helpers;
using Jallatro.UI;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class SimulationHelper
	{
	}
}
