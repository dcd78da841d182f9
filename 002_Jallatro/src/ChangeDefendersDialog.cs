using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Utils;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;

public class ChangeDefendersDialog : BaseDialog {

    public GridLayoutGroup activeUnitsGrid;    // The grid the active units will go into
    public GameObject activeUnitPrefab;        // The type of game object to spawn in the active units grid and represent the active active units.

    public GridLayoutGroup availableUnitsGrid; // The grid the available units will go into
    public GameObject availableUnitPrefab;     // The type of game object to spawn in the available units grid and represent the available units.

    private List<ExperientialItemGridItem> m_availableGridItems = new List<ExperientialItemGridItem>();
    private DefenderUnitGridItem[] m_activeGridItems;

    private DefenderBuildingBehaviour m_defenderBuildingComponent;

    public void OnAvailableItemClick(ExperientialItemGridItem gridItem) {
        UnitItemModel unitModel = gridItem.model as UnitItemModel;

        // remove from active
        if(gridItem.isSelected) {
            RemoveSelectedItem(unitModel);
        }
        // add to active
        else {
            AddAvailableItem(unitModel);
        }
    }

    public void OnActiveItemRemove(ExperientialItemGridItem gridItem) {
        UnitItemModel unitModel = gridItem.model as UnitItemModel;
        RemoveSelectedItem(unitModel);
    }

    private void AddAvailableItem(UnitItemModel unitModel) {
        // check required variables
        BuildingItemModel buildingModel = m_defenderBuildingComponent.Model as BuildingItemModel;
        if(unitModel == null || buildingModel == null) {
            return;
        }

        // find an empty defender slot
        DefenderUnitGridItem activeGridItem = null;

        int emptySlotPosition = -1;
        for(int i = 0; i < m_activeGridItems.Length; i++) {
            DefenderUnitGridItem gridItem = m_activeGridItems[i];
            SpawnPoint spawnPoint         = m_defenderBuildingComponent.spawnPoints[i];

            if(!IsSpawnPointEligible(spawnPoint)) {
                continue;
            }

            if(gridItem && gridItem.model == null) {
                activeGridItem     = gridItem;
                emptySlotPosition  = i;
                break;
            }
        }

        // find the slot
        if(activeGridItem == null) {
            return;
        }

        // find the associated grid item
        ExperientialItemGridItem availableGridItem = FindAvailableGridItemByModel(unitModel);
        if(availableGridItem == null) {
            return;
        }

        activeGridItem.Populate(unitModel);
        activeGridItem.isRemoveable = true;

        // visually select this item
        availableGridItem.isSelected = true;

        unitModel.buildingObjectId = buildingModel.objectId;
        unitModel.spawnPosition = emptySlotPosition;

        buildingModel.defenderObjectIds.Add(unitModel.objectId);

        m_defenderBuildingComponent.SpawnDefenders();

        // create a transaction
        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(
            new ItemTransaction(
                "AddDefenderToBuilding",
                buildingModel,
                new Dictionary<string, object>{
                    {"unitObjectId", unitModel.objectId},
                    {"spawnPosition", emptySlotPosition}
                },
                null
            ));
    }

    private void RemoveSelectedItem(UnitItemModel unitModel) {
        // check required business logic
        BuildingItemModel buildingModel = m_defenderBuildingComponent.Model as BuildingItemModel;
        if(unitModel == null || buildingModel == null) {
            return;
        }

        // find the associated active grid item
        DefenderUnitGridItem activeGridItem = null;

        for(int i = 0; i < m_activeGridItems.Length; i++) {
            DefenderUnitGridItem i_gridItem = m_activeGridItems[i];
            if(i_gridItem && i_gridItem.model == unitModel) {
                activeGridItem = i_gridItem;
                break;
            }
        }

        if(activeGridItem == null) {
            return;
        }

        // find the associated grid item
        ExperientialItemGridItem availableGridItem = FindAvailableGridItemByModel(unitModel);
        if(availableGridItem == null) {
            return;
        }

        // clear this item
        activeGridItem.Populate(null);
        activeGridItem.isRemoveable = false;

        // visually select this item
        availableGridItem.isSelected = false;

        // update instance
        unitModel.buildingObjectId = null;

        buildingModel.defenderObjectIds.Remove(unitModel.objectId);

        m_defenderBuildingComponent.SpawnDefenders();

        // update defender slots
        for(int i = 0; i < m_activeGridItems.Length; i++) {
            DefenderUnitGridItem gridItem = m_activeGridItems[i];
            SpawnPoint spawnPoint         = m_defenderBuildingComponent.spawnPoints[i];

            UpdateDefenderSlot(spawnPoint, gridItem);
        }

        // create a transaction
        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(
            new ItemTransaction(
                "RemoveDefenderFromBuilding",
                buildingModel,
                new Dictionary<string, object>{
                    {"unitObjectId", unitModel.objectId}
                },
                null
            ));
    }

    private void UpdateDefenderSlot(SpawnPoint spawnPoint, DefenderUnitGridItem itemBehaviour) {
        if(!IsSpawnPointEligible(spawnPoint)) {
            itemBehaviour.MakePlotLevelRequirement(GetSpawnPointLevelRequirement(spawnPoint));
        }

        if(spawnPoint.IsBoss) {
            itemBehaviour.MakeBoss();
        }
    }

    public void Populate(DefenderBuildingBehaviour defenderBuildingComponent) {

        // cache for later
        m_defenderBuildingComponent = defenderBuildingComponent;

        // clear previous data
        if(activeUnitsGrid) {
            GameObjectUtil.DestroyChildren(activeUnitsGrid.gameObject);
        }

        if(availableUnitsGrid) {
            GameObjectUtil.DestroyChildren(availableUnitsGrid.gameObject);
        }
        m_availableGridItems.Clear();

        // required variables
        BuildingItemModel buildingModel                =  defenderBuildingComponent.Model as BuildingItemModel;
        List<UnitItemModel> unitModels                 =  ItemUtil.FilterItemsOfType<UnitItemModel>(UserManager.instance.items);

        if(buildingModel == null || unitModels == null) {
            return;
        }

        // sort the list
        unitModels.Sort();

        // sort all unit models into building layout positions and populate available units
        UnitItemModel[] unitModelsInLayout = new UnitItemModel[defenderBuildingComponent.spawnPoints.Count];
        int availableUnitsCount = 0;

        foreach(UnitItemModel unitModel in unitModels) {

            bool assignedToBuilding  = !string.IsNullOrEmpty(unitModel.buildingObjectId);
            bool isSelected          = false;

            // this unit is assigned to this building
            if(assignedToBuilding &&
                unitModel.buildingObjectId == defenderBuildingComponent.Model.objectId &&
                unitModel.spawnPosition >= 0 && unitModel.spawnPosition < unitModelsInLayout.Length) {
                unitModelsInLayout[unitModel.spawnPosition] = unitModel;
                isSelected = true;
            }

            // this unit is assigned to another building, skip it
            if(assignedToBuilding && !isSelected) {
                continue;
            }

            if(availableUnitsGrid && availableUnitPrefab) {
                // create
                GameObject gridItemGameObject       = UIUtil.AddChild(availableUnitsGrid.gameObject, availableUnitPrefab, false);
                ExperientialItemGridItem gridItem   = GameObjectUtil.GetComponent<ExperientialItemGridItem>(gridItemGameObject, false);

                availableUnitsCount++;

                // set up
                if(gridItem != null) {
                    m_availableGridItems.Add(gridItem);

                    gridItem.Populate(unitModel);
                    gridItem.isSelected = isSelected;
                    gridItem.isAddable = false;
                    gridItem.isRemoveable = false;
                    gridItem.interactable = true;

                    gridItem.clickAction = ExperientialItemGridItem.Action.Callback;
                    gridItem.clickListeners += OnAvailableItemClick;
                }
            }
        }

        UIUtil.FitGridToContents(availableUnitsGrid, availableUnitsCount);

        // populate active units in building layout
        m_activeGridItems = new DefenderUnitGridItem[defenderBuildingComponent.spawnPoints.Count];
        if(activeUnitsGrid && activeUnitPrefab) {
            for(int i = 0; i < unitModelsInLayout.Length; i++) {
                UnitItemModel unitModel = unitModelsInLayout[i];        // this can be null if there is nothing in the slot yet

                // create
                GameObject gridItemGameObject   = UIUtil.AddChild(activeUnitsGrid.gameObject, activeUnitPrefab, false);
                DefenderUnitGridItem gridItem   = GameObjectUtil.GetComponent<DefenderUnitGridItem>(gridItemGameObject, false);

                // set up
                if(gridItem != null) {
                    m_activeGridItems[i] = gridItem;

                    gridItem.Populate(unitModel);
                    gridItem.isAddable = false;
                    gridItem.isRemoveable = (unitModel != null);
                    gridItem.removeButtonClickListeners += OnActiveItemRemove;

                    // init for plot requirements
                    SpawnPoint spawnPoint     = defenderBuildingComponent.spawnPoints[i];
                    UpdateDefenderSlot(spawnPoint, gridItem);
                }
            }
        }
    }

    // a spawn point is eligible unless its plot level requirement is not met
    private bool IsSpawnPointEligible(SpawnPoint spawnPoint) {
        PlotLevelRequirement requirement = spawnPoint.gameObject.GetComponent<PlotLevelRequirement>();
        if(requirement != null && !requirement.MeetsRequirements()) {
            return false;
        }

        return true;
    }

    // the minimum plot level required by a spawn point, or 0 if there is none
    private int GetSpawnPointLevelRequirement(SpawnPoint spawnPoint) {
        PlotLevelRequirement requirement = spawnPoint.gameObject.GetComponent<PlotLevelRequirement>();
        if(requirement != null) {
            return requirement.minimumPlotLevelRequired;
        }

        return 0;
    }

    // obtain an available grid item that references this particular model instance
    private ExperientialItemGridItem FindAvailableGridItemByModel(UnitItemModel unitModel) {
        ExperientialItemGridItem availableGridItem = null;

        if(m_availableGridItems != null) {
            foreach(ExperientialItemGridItem gridItem in m_availableGridItems) {
                if(gridItem.model == unitModel) {
                    availableGridItem = gridItem;
                    break;
                }
            }
        }

        return availableGridItem;
    }
}
