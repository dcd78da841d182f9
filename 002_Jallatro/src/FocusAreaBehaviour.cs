/*
 * One focus spotlight of the FTUE overlay (the circle or the rectangle that FTUEClickFocus holds,
 * or a spotlight of its own): Focus moves it over a UI element, or over the screen point of a
 * world object, offset and scaled, and shows its arrow turned as asked; Reset puts it back in the
 * middle of the screen at its own size with no arrow.
 */
using UnityEngine;
using Jallatro.Utils;

public class FocusAreaBehaviour : MonoBehaviour
{
	public GameObject arrow;

	public void Focus(GameObject target, Vector2 offset, Vector3 scale, bool showArrow, int arrowRotation)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();

		if (target != null && rectTransform != null)
		{
			if (target.GetComponent<RectTransform>() != null)
			{
				rectTransform.position = target.transform.position;
				rectTransform.anchoredPosition += offset;
			}
			else
			{
				Vector3 screenPoint = CameraUtil.GetMainCamera().WorldToScreenPoint(target.transform.position);
				rectTransform.anchoredPosition = UIUtil.ScreenToRectLocation(new Vector2(screenPoint.x, screenPoint.y)) + offset;
			}
		}

		transform.localScale = scale;

		if (arrow != null)
		{
			arrow.SetActive(showArrow);
			arrow.transform.localRotation = Quaternion.Euler(0f, 0f, arrowRotation);
		}
	}

	public void Reset()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();

		if (rectTransform != null)
		{
			rectTransform.anchoredPosition = Vector2.zero;
		}

		transform.localScale = Vector3.one;

		if (arrow != null)
		{
			arrow.SetActive(false);
		}
	}
}
