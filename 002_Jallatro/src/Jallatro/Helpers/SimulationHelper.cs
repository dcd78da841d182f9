/*
 * Empty class with no members or behaviour.
 */
using UnityEngine;

using Jallatro.Data;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class SimulationHelper
	{
	}
}
