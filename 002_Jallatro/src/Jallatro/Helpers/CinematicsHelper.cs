using UnityEngine;

namespace Jallatro.Helpers
{
	public class CinematicsHelper
	{
		/// <summary>
		/// Stops all animation in scene that is on Animator components
		/// </summary>
		/// <remarks>
		/// Do not use this for pausing the game. This is to only be used for cinematics
		/// </remarks>
		public static void StopAllAnimation()
		{
			var animators = Object.FindObjectsOfType<Animator>();

			foreach (var animator in animators) 
			{
				animator.speed = 0f;
			}
		}
	}
}
