/*
 * The square shown under a draggable item while the grid overlay is visible: green where the item
 * may stay (beside the road, in bounds, not overlapping), red where it may not, and stronger while
 * the item is selected or dragged.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;

public class GridValidationSquare : MonoBehaviour
{
	public Color validColor = new Color(0f, 1f, 0f, 0.25f);
	public Color invalidColor = new Color(1f, 0f, 0f, 0.25f);
	public float selectedAlpha = 0.5f;

	public void SetSize(float size)
	{
		UIUtil.SetSizeDelta(gameObject, new Vector2(size, size));
	}

	public void UpdateGrid(bool isValid, bool isSelected)
	{
		Image image = GetComponent<Image>();

		if (image != null)
		{
			Color color = isValid ? validColor : invalidColor;

			if (isSelected)
			{
				color.a = selectedAlpha;
			}

			image.color = color;
		}
	}
}
