/*
 * Arena slot placement; -1 in either position or wave marks the slot as unset.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class ArenaSlotModel
	{
		public int position = -1;
		public int wave = -1;

		public ArenaSlotModel() { }

		public bool isSlotValid() {
			return wave > -1 && position > -1;
		}
	}
}
