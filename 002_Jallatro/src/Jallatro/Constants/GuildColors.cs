/*
 * Shared colour values for guild name and chat text. Own-player, officer and owner entries use the
 * same colours for usernames and messages, while pending chat messages are grey. The fields are
 * static and not readonly, so code can reassign them at runtime.
 */
using UnityEngine;

namespace Jallatro.Constants
{
	public class GuildColors
	{
		// COLORS
		public static Color USERNAME_DEFAULT		= Color.white;
		public static Color USERNAME_SELF			= new Color(0.12f, 1f, 0f, 1f);			// 1FFF00
		public static Color USERNAME_OFFICER		= new Color(0.63f, 0.42f, 1f, 1f);		// A16AFF
		public static Color USERNAME_OWNER			= new Color(1f, 0.85f, 0.07f, 1f);		// FFD812

		public static Color CHAT_MESSAGE_PENDING	= Color.gray;
		public static Color CHAT_MESSAGE_DEFAULT	= Color.white;
		public static Color CHAT_MESSAGE_SELF		= new Color(0.12f, 1f, 0f, 1f);		    // 1FFF00
		public static Color CHAT_MESSAGE_OFFICER	= new Color(0.63f, 0.42f, 1f, 1f);		// A16AFF
		public static Color CHAT_MESSAGE_OWNER		= new Color(1f, 0.85f, 0.07f, 1f);      // FFD812
		public static Color CHAT_ACTION_DEFAULT		= new Color (0f, 0.8f, 1f, 1f); 
	}
}
