/*
 * The outline laid under a selected building, as wide as its footprint; its drag indicator shows
 * only while the building can be dragged.
 */
using UnityEngine;
using Jallatro.Utils;

public class GridSelectionBorder : MonoBehaviour
{
	public GameObject dragIndicator;

	private bool m_isDraggable;

	public bool isDraggable
	{
		get { return m_isDraggable; }
		set
		{
			m_isDraggable = value;

			if (dragIndicator != null)
			{
				dragIndicator.SetActive(value);
			}
		}
	}

	public void SetSize(float size)
	{
		UIUtil.SetSizeDelta(gameObject, new Vector2(size, size));
	}
}
