/*
 * Colours written in the config as hex strings: "RRGGBB" or "RRGGBBAA", with or without a leading
 * '#'. A colour without alpha is opaque, and an empty string gives black.
 */
using System;
using UnityEngine;

namespace Jallatro.Utils
{
	public class ColorUtil
	{
		public static Color HexToColor(string hex)
		{
			if (string.IsNullOrEmpty(hex))
			{
				return Color.black;
			}

			uint value = Convert.ToUInt32(hex.TrimStart('#'), 16);

			if (hex.TrimStart('#').Length <= 6)
			{
				value = (value << 8) | 0xFF;
			}

			return new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
		}
	}
}
