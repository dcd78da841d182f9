/*
 * Shows a unit in a dialog: the unit's prefab wearing its equipment (found in the given items, or
 * else in the user's), playing the given animation, popping in when asked. With no delay the unit
 * is there as soon as Populate returns; with one it comes after that many seconds, and then
 * onUnitGameObjectLoadCallback is called. A click on the panel hands the unit's model to the
 * click callback.
 */
using System.Collections;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class UnitItemPreviewPanel : GameObjectPreviewPanel
{
	public delegate void ClickDelegate(UnitItemModel model);

	public System.Action onUnitGameObjectLoadCallback;

	private UnitItemModel m_model;
	private ClickDelegate m_clickCallback;
	private Coroutine m_delayedPopulate;

	public GameObject unit
	{
		get { return previewObject; }
	}

	public void Populate(UnitItemModel model, bool popIn = false, string animationName = null, ClickDelegate clickCallback = null, float delay = 0f, ItemModelList items = null)
	{
		Clear();
		m_model = model;
		m_clickCallback = clickCallback;

		if (model == null)
		{
			return;
		}

		if (delay > 0f && gameObject.activeInHierarchy)
		{
			m_delayedPopulate = StartCoroutine(ShowUnitAfterDelay(model, popIn, animationName, delay, items));
		}
		else
		{
			ShowUnit(model, popIn, animationName, items);
		}
	}

	private IEnumerator ShowUnitAfterDelay(UnitItemModel model, bool popIn, string animationName, float delay, ItemModelList items)
	{
		yield return new WaitForSeconds(delay);

		m_delayedPopulate = null;
		ShowUnit(model, popIn, animationName, items);
	}

	private void ShowUnit(UnitItemModel model, bool popIn, string animationName, ItemModelList items)
	{
		GameObject go = ItemUtil.InstantiateItem(model);
		ShowObject(go, popIn);

		if (go != null)
		{
			Provision.AttachEquipment(go, items);

			if (!string.IsNullOrEmpty(animationName))
			{
				PlayAnimation(animationName);
			}

			if (onUnitGameObjectLoadCallback != null)
			{
				onUnitGameObjectLoadCallback();
			}
		}
	}

	public void PlayAnimation(string animationName)
	{
		Animator animator = (unit != null) ? unit.GetComponentInChildren<Animator>() : null;

		if (animator != null)
		{
			animator.Play(animationName);
		}
	}

	public override void Clear()
	{
		if (m_delayedPopulate != null)
		{
			StopCoroutine(m_delayedPopulate);
			m_delayedPopulate = null;
		}

		base.Clear();
	}

	public void OnClick()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(m_model);
		}
	}
}
