/*
 * A building that defenders are assigned to. Each SpawnPoint under it is a defender slot, in
 * hierarchy order; the unit assigned to the building whose spawnPosition is a slot's index is
 * spawned there, and a slot without one spawns its default unit. The units are the user's, or in
 * an assault the defender's from the battle manifest. It spawns them once the building is set up
 * and whenever the assignment changes; its context menu button opens the ChangeDefendersDialog.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Helpers;

public class DefenderBuildingBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
	public const string CHANGE_DEFENDERS_BUTTON_NAME = "ChangeDefendersButton";

	private List<SpawnPoint> m_spawnPoints;

	public List<SpawnPoint> spawnPoints
	{
		get
		{
			if (m_spawnPoints == null)
			{
				m_spawnPoints = new List<SpawnPoint>(GetComponentsInChildren<SpawnPoint>(true));
			}
			return m_spawnPoints;
		}
	}

	public void SpawnDefenders()
	{
		bool isAssault = GameHelper.GetSceneController() is AssaultSceneController;
		ItemModelList items = isAssault && MonoBehaviourSingleton<UserManager>.instance.battleManifest != null ? MonoBehaviourSingleton<UserManager>.instance.battleManifest.defenderItems : null;
		List<UnitItemModel> defenders = ItemHelper.instance.GetDefenders(Model as BuildingItemModel, items);

		for (int i = 0; i < spawnPoints.Count; i++)
		{
			spawnPoints[i].unitModel = defenders.Find(defender => defender.spawnPosition == i);
			spawnPoints[i].SpawnUnit();
		}
	}

	private IEnumerator SpawnDefendersWhenInitialized()
	{
		while (!ObjectPoolInitComplete())
		{
			yield return null;
		}

		SpawnDefenders();
	}

	#region HUD Context Menu Logic

	public override string GetContextMenuButtonIconName(string buttonName)
	{
		return IconSprites.ASSIGN_DEFENDERS_ICON;
	}

	public override void OnContextMenuButtonClick(string buttonName)
	{
		ChangeDefendersDialog dialog = DialogManager.instance.DisplayDialog<ChangeDefendersDialog>();
		if (dialog != null)
		{
			dialog.Populate(this);
		}
	}

	#endregion

	#region IObjectPoolable

	bool IObjectPoolable.ObjectPoolInitComplete()
	{
		return ObjectPoolInitComplete();
	}

	void IObjectPoolable.RequestObjectPoolInit()
	{
		RequestObjectPoolInit();

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(SpawnDefendersWhenInitialized());
		}
	}

	#endregion
}
