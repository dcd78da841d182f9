/*
 * Forwards cursor and move-indicator requests to the mouse held by the current scene controller.
 * Each call looks the mouse up again through GetMouse and does nothing when there is no scene
 * controller or it has no mouse, so callers need no null checks.
 */
using UnityEngine;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
	public class InputUtil
	{
		public InputUtil()
		{	
		}
	
		public static void ShowMoveIndicator(Vector3 position)
		{
			UltraMouse mouse = GetMouse();

			if (mouse != null)
			{
				mouse.ShowMoveIndicator(position);
			}
		}

		public static void ShowDefaultCursor()
		{
			UltraMouse mouse = GetMouse();
			
			if (mouse != null)
			{
				mouse.ShowDefaultCursor();
			}
		}	

		public static void ShowMoveCursor()
		{
			UltraMouse mouse = GetMouse();
			
			if (mouse != null)
			{
				mouse.ShowMoveCursor();
			}
		}

		public static void ShowAttackCursor()
		{
			UltraMouse mouse = GetMouse();
			
			if (mouse != null)
			{
				mouse.ShowAttackCursor();
			}
		}

		private static UltraMouse GetMouse()
		{
			UltraMouse mouse = null;
			BaseSceneController scene = GameHelper.GetSceneController();
			
			if (scene != null)
			{
				mouse = scene.mouse;
			}
			
			return mouse;
		}
	}
}
