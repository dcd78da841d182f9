/*
 * Shows one hero in an army list: an item grid cell cloned from a prefab, plus optional hit point
 * text, health bar and summon delay counter that all start hidden. Populate must run first,
 * because it stores the hero whose UnitStats feed RefreshHitpoints and Refresh. The other public
 * methods then reveal overlays, update the summon counter or switch off clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ArmyHeroItem : MonoBehaviour
{
    public GameObject experientialGridItemPrefab;

    public Text hitpointsTextfield;
	public ProgressBarBehaviour healthProgressBar;
    public GameObject summonDelayContainer;

	/// <summary>
	/// Hero object whose UnitStats are read on each hit point refresh; it is null until Populate
	/// runs.
	/// </summary>
	private GameObject m_hero;

    [HideInInspector]
	public ExperientialItemGridItem experientialGridItemInstance;

	private void Awake()
	{
		if(healthProgressBar)
		{
            healthProgressBar.gameObject.SetActive(false);
		}

		if(hitpointsTextfield)
		{
			hitpointsTextfield.gameObject.SetActive(false);
		}

        if(summonDelayContainer)
        {
            summonDelayContainer.SetActive(false);
        }
	}

    public void Populate(UnitItemModel model, GameObject hero, ExperientialItemGridItem.ButtonClickDelegate clickCallback )
	{
		m_hero = hero;
	
		GameObject instance = UIUtil.AddChild( gameObject, experientialGridItemPrefab, false );
		// Moving the new cell to first sibling makes Unity UI draw it behind the overlays already
		// placed under this object.
		instance.transform.SetAsFirstSibling();

		experientialGridItemInstance = GameObjectUtil.GetComponent<ExperientialItemGridItem>( instance, false );
		if( experientialGridItemInstance != null )
		{
			experientialGridItemInstance.Populate( model );
            experientialGridItemInstance.isAddable = false;
            experientialGridItemInstance.isRemoveable = false;
            experientialGridItemInstance.clickAction = ExperientialItemGridItem.Action.Callback;
            experientialGridItemInstance.clickListeners += clickCallback;
        }

		RefreshHitpoints();
	}

    public void UpdateSummonDelay(int turnsLeft)
    {
        if (summonDelayContainer)
        {
            Text summonDelayText = summonDelayContainer.GetComponentsInChildren<Text>(true)[0];
            if (summonDelayText)
            {
                // Zero or negative hides the counter; a value of 3 shows "3".
                if (turnsLeft <= 0)
                {
                    summonDelayContainer.SetActive(false);
                }
                else
                {
                    summonDelayContainer.SetActive(true);
                    summonDelayText.text = turnsLeft.ToString();
                }
            }
        }
    }

    public void Refresh()
    {
        RefreshHitpoints();
    }

	private void RefreshHitpoints()
	{
		UnitStats stats = m_hero.GetComponent<UnitStats>();

		// Rounds up, so any fraction above zero shows at least 1: 0.4 shows "1" and 12.2 shows
		// "13".
		hitpointsTextfield.text = Mathf.CeilToInt(stats.HitPoints).ToString();

		healthProgressBar.maxValue = stats.MaxHitPoints;
		healthProgressBar.currentValue = stats.HitPoints;
	}

	public void ShowHitpointBar()
	{
		healthProgressBar.gameObject.SetActive( true );
	}

	public void DisableClicks()
	{
		UnityEngine.UI.Button button = this.gameObject.GetComponentInChildren<UnityEngine.UI.Button>();
		if( button != null )
		{
			// Turning interactable back on first lets the button return to its normal look. With
			// transitions then off, disabling it keeps that look instead of switching to the
			// disabled tint.
			button.interactable = true;
			button.transition = Selectable.Transition.None;
			button.interactable = false; 
		}
	}
}
