/*
 * The feedback on selected city objects: a short pop of their scale when selected, and a pulse of
 * their tint (as the road's selection tint) on the ground under them until deselected. The tint
 * goes back to the object's own materials, kept by CachedRendererMaterial.
 */
using UnityEngine;

namespace Jallatro.Utils
{
	public class SelectionUtil
	{
		private const float SCALE_AMOUNT = 1.1f;
		private const float SCALE_TIME = 0.15f;
		private const float PULSE_TIME = 0.5f;
		private static readonly Color PULSE_COLOR = new Color(0.75f, 0.75f, 0.75f);

		/// <summary>
		/// Grows the object a little and brings it back; an object still popping is left alone, so
		/// its scale does not creep.
		/// </summary>
		public static void ScaleObject(GameObject go)
		{
			if (go == null || LeanTween.isTweening(go))
			{
				return;
			}

			Vector3 scale = go.transform.localScale;
			LeanTween.scale(go, scale * SCALE_AMOUNT, SCALE_TIME).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
			{
				LeanTween.scale(go, scale, SCALE_TIME).setEase(LeanTweenType.easeInQuad);
			});
		}

		/// <summary>
		/// Pops each child of the container in place, as a selection spread over many pieces.
		/// </summary>
		public static void ScaleSelection(GameObject container)
		{
			foreach (Transform child in container.transform)
			{
				ScaleObject(child.gameObject);
			}
		}

		public static void StartPulse(GameObject go)
		{
			GameObjectUtil.GetOrCreateComponent<CachedRendererMaterial>(go);
			LeanTween.value(go, (float value) =>
			{
				RendererUtil.SetRendererColor(go, Color.Lerp(Color.white, PULSE_COLOR, value));
			}, 0f, 1f, PULSE_TIME).setLoopPingPong();
		}

		public static void StopPulse(GameObject go)
		{
			LeanTween.cancel(go);

			CachedRendererMaterial cachedRendererMaterial = go.GetComponent<CachedRendererMaterial>();
			if (cachedRendererMaterial != null)
			{
				cachedRendererMaterial.ResetMaterials();
			}
		}
	}
}
