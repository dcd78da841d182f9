/*
 * Makes a placed object selectable by tap. Selecting it shows a context menu whose buttons come
 * from the sibling components it carries, draws a range circle sized from a trigger sphere
 * collider, and pulses the ground tiles under its footprint. The static currentObject keeps at
 * most one object selected, so Select first deselects the previous holder and any selected road.
 * Menu callbacks come back through the button-name constants to open an info dialog or to flip the
 * building model's gate flag, which is recorded as a transaction. When taken from an object pool,
 * the object clears its state, waits for the base class to finish its pool init, and then reads
 * its range radius.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Utils;
using Jallatro.Serialization;

public class SelectableObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
	/// <summary>
	/// These names are the keys both when creating HUDContextMenuButton instances owned by this
	/// object and in the switch statements that answer each button's icon, text, enabled state and
	/// click.
	/// </summary>
	const string INFO_BUTTON_NAME 	= "InfoButton";
    const string ADD_GATE_BUTTON_NAME = "AddGateButton";
    const string REMOVE_GATE_BUTTON_NAME = "RemoveGateButton";
    const string MAXED_GATE_BUTTON_NAME = "MaxedGateButton";

    /// <summary>
    /// Loaded from JSON. When false, OnSimpleTap ignores taps, but a direct call to Select still
    /// works.
    /// </summary>
    [InitializeFromJSON] public bool				IsSelectable = true;

	private bool 									m_isSelected;
	private GridSelectionBorder						m_selectionBorder;
	private List<GameObject>						m_groundTiles;
	private GameObject								m_rangeIndicator;
	/// <summary>
	/// -1 means no range. ShowRangeIndicator draws only when this is zero or more, so an object
	/// without a trigger SphereCollider never gets a circle.
	/// </summary>
	private float									m_rangeRadius = -1.0f;
	/// <summary>
	/// Stays false from RequestObjectPoolInit until the coroutine finishes, and
	/// ObjectPoolInitComplete reports it.
	/// </summary>
	private bool 									m_ObjectPoolInitialized;
	/// <summary>
	/// Shared by every instance. Select overwrites it, and Deselect clears it only while it still
	/// points at that same instance.
	/// </summary>
	public static SelectableObjectBehaviour			currentObject = null;

	public override bool IsSelected {
		get { return m_isSelected; }
	}

	/// <summary>
	/// Runs as a coroutine started by RequestObjectPoolInit. If Select is called during the wait,
	/// m_isSelected is true again, and the selection is re-applied at the end once components are
	/// ready.
	/// </summary>
	private System.Collections.IEnumerator ObjectPoolAwake()
	{
		// Reset
		m_isSelected = false;
		m_rangeRadius = -1.0f;

        if (m_selectionBorder)
        {
            Destroy(m_selectionBorder);
        }

        if (m_groundTiles != null)
        {
            m_groundTiles = null;
        }

        if (m_rangeIndicator != null)
        {
            Destroy(m_rangeIndicator);
        }

        base.RequestObjectPoolInit();

        // WaitForSeconds runs on scaled time, so this poll advances only while the game clock
        // does.
        while (!base.ObjectPoolInitComplete())
        {
            yield return new WaitForSeconds(0.1f);
        }

    	// A radius is taken only from a trigger collider; a solid SphereCollider leaves the range
    	// at -1.
    	SphereCollider rangeCollider = GameObjectUtil.GetComponent<SphereCollider>(gameObject, true);
		if(rangeCollider != null && rangeCollider.isTrigger) 
		{
			m_rangeRadius = rangeCollider.radius;
		}

        if(m_isSelected)
	    {
		    Select();
	    }

        m_ObjectPoolInitialized = true;
	}

	/// <summary>
	/// A coroutine can only be started on an active object. When the object is inactive, the flag
	/// stays false until a later call finds it active.
	/// </summary>
	public void RequestObjectPoolInit()
	{
		m_ObjectPoolInitialized = false;
		
		if(gameObject.activeInHierarchy == true)
		{
			StartCoroutine(ObjectPoolAwake());
		}
	}

	public bool ObjectPoolInitComplete()
	{
		return m_ObjectPoolInitialized;
	}


	/// <summary>
	/// Removes this object's border and range circle. It closes the HUD context menu only if the
	/// menu belongs to this object.
	/// </summary>
	private void OnDestroy()
	{
		HideSelectionBorder();
		HideRangeIndicator();

		HUDManager hud = HUDManager.instance;
		if (hud != null && hud.contextMenuSelectedItem == gameObject)
		{
			hud.HideContextMenu();
		}
	}

	/// <summary>
	/// A tap toggles selection only when all of these hold: the component is enabled, the object is
	/// selectable, no tutorial targets another object, no UI has focus, and the scene is not being
	/// dragged. Nothing happens while the object itself is being dragged. A selected object in
	/// construction preview stays selected when tapped.
	/// </summary>
	public void OnSimpleTap()
	{
		if (enabled == true && IsSelectable == true && IsFTUELocked() == false && UIUtil.DoesUIHaveFocus() == false && IsSceneDragging == false)
		{
			// Allow object selection if it is not being dragged or is not in preview mode
			if (m_draggableComponent == null || (m_draggableComponent != null && m_draggableComponent.IsDragging == false))
			{
				if (m_isSelected)
				{
					if (m_constructableComponent == null || (m_constructableComponent != null && m_constructableComponent.IsPreview == false))
					{
						Deselect();
						UltraSoundManager.instance.PlayClip(AudioClipName.BuildingDeselect);
					}
				}
				else
				{
					Select();
					UltraSoundManager.instance.PlayClip(AudioClipName.BuildingSelect);
				}
			}
		}
	}

	public void OnLongTap()
	{

	}

    /// <summary>
    /// Only the maxed-gate button is disabled. Every other name, including unknown ones, counts as
    /// enabled.
    /// </summary>
    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        bool isEnabled = true;

        switch(buttonName)
        {                
            case MAXED_GATE_BUTTON_NAME:
                isEnabled = false;
                break;
        }

        return isEnabled;
    }

    /// <summary>
    /// Any name not listed gives an empty icon name.
    /// </summary>
    public override string GetContextMenuButtonIconName(string buttonName)
    {
        string iconName = string.Empty;

        switch (buttonName)
        {
            case INFO_BUTTON_NAME:
                iconName = "InfoIcon";
                break;

            case ADD_GATE_BUTTON_NAME:
                iconName = "GateUpIcon";
                break;

            case REMOVE_GATE_BUTTON_NAME:
                iconName = "GateDownIcon";
                break;

            case MAXED_GATE_BUTTON_NAME:
                iconName = "LighterLockIcon";
                break;
        }

        return iconName;
    }

	/// <summary>
	/// Only the maxed-gate button gets text. If the overall maximum is reached, it shows the maxed
	/// label. Otherwise it fills nextLevel with the level at which the limit next changes; for
	/// example, 12 gives the replacement nextLevel → "12".
	/// </summary>
	public override string GetContextMenuButtonText(string buttonName)
	{
		string buttonText = string.Empty;

        switch (buttonName)
        {                
            case MAXED_GATE_BUTTON_NAME:
                if (GateHelper.instance.HasReachedMaxLevelLimit() == true)
                {
                    buttonText = LocalizationHelper.Instance.GetText("ContextLabel_GateMaxed");
                }
                else
                {
                    int levelForNextUpgrade = GateHelper.instance.GetLevelForNextLimitChange();
                    var replacements = new Dictionary<string, string> { { "nextLevel", levelForNextUpgrade.ToString() } };
                    buttonText = LocalizationHelper.Instance.GetText("ContextLabel_GateNextLevel", replacements);
                }
                break;
        }

		return buttonText;
	}

	/// <summary>
	/// The maxed-gate button has no case here, so clicking it does nothing.
	/// </summary>
	public override void OnContextMenuButtonClick(string buttonName)
	{
		switch(buttonName)
		{
			case INFO_BUTTON_NAME:
				BuildingInfoDialog dialog = DialogManager.instance.DisplayDialog<BuildingInfoDialog>();
				if(dialog)
				{
					dialog.Populate(gameObject, false);
				}
				break;

            case ADD_GATE_BUTTON_NAME:
                ChangeGateState(true);
                break;

            case REMOVE_GATE_BUTTON_NAME:
                ChangeGateState(false);
                break;
        }
	}

	/// <summary>
	/// The previous object is deselected before currentObject is overwritten, so its Deselect still
	/// sees itself as current and clears the static. The visual steps run only once m_initalized is
	/// set; before that, only the flag and the static change. The grid validation refresh always
	/// runs.
	/// </summary>
	public void Select()
	{
        // Need to deselect current one
        if (currentObject != null && currentObject != this)
        {
            currentObject.Deselect();
        }

        if (RoadManager.instance != null && RoadManager.instance.isSelected)
        {
            RoadManager.instance.Deselect();
        }

        m_isSelected = true;
        currentObject = this;

		if (m_initalized) 
		{
			ShowContextMenu();
			PlayUnitAnimation();
			ShowRangeIndicator();
			StartPulse();

			SelectionUtil.ScaleObject(gameObject);
			PlayMakerUtil.SendGlobalEvent("SELECTABLE_OBJECT_CLICK");
		}

		GridSystemManager.instance.RefreshValidationState();
	}

	/// <summary>
	/// If another object has already become current, the static is left pointing at that object.
	/// </summary>
	public void Deselect()
	{
		m_isSelected = false;			
        
		if (currentObject == this)
		{
			currentObject = null;
		}

		if(m_initalized) 
		{
			HideContextMenu();
			HideRangeIndicator();
			StopPulse();	
		}

		GridSystemManager.instance.RefreshValidationState();
	}

	/// <summary>
	/// Plays the Emote state on every Animator found, including one on this object itself.
	/// </summary>
	private void PlayUnitAnimation()
	{
		// Also make the units below this guy talk
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		foreach(Animator anim in anims)
		{
			anim.Play("Emote");
		}
	}

	public void SetDefaultOutlineColor()
	{
		// Dark grey with full alpha.
		SetOutlineColor(new Color(0.2f, 0.2f, 0.2f, 1));
	}

	/// <summary>
	/// Uses the first SkinnedMeshRenderer in the children and falls back to a MeshRenderer. Going
	/// through material rather than sharedMaterial gives the renderer its own material instance, so
	/// other objects using the same material keep their colour.
	/// </summary>
	public void SetOutlineColor(Color newColor)
	{
		Renderer renderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		
		if(renderer == null)
		{
			renderer = gameObject.GetComponentInChildren<MeshRenderer>();
		}

		if(renderer != null)
		{
			renderer.material.SetColor("_OutlineColor", newColor);	
		}
	}

	#region Context Menu

	/// <summary>
	/// In design mode the design list is used; otherwise the normal in-game list is used. The HUD
	/// receives whichever list results, even an empty one.
	/// </summary>
	private void ShowContextMenu()
	{
		List<HUDContextMenuButton> menuButtons;

		bool isDesignMode = GameHelper.IsDesignMode();
		bool isEditorMode = false;

        if (isDesignMode == true)
        {
            menuButtons = GetContextMenuButtonsDesignMode();
        }
        else if (isEditorMode == true)
        {
            menuButtons = GetContextMenuButtonsEditorMode();
        }
        else
        {
            menuButtons = GetContextMenuButtons();
        }

		if(HUDManager.instance)
		{
			HUDManager.instance.ShowContextMenu(menuButtons, gameObject);
		}
	}

    /// <summary>
    /// Always returns an empty list, so in design mode the menu opens with no buttons.
    /// </summary>
    List<HUDContextMenuButton> GetContextMenuButtonsDesignMode()
    {
        List<HUDContextMenuButton> menuButtons = new List<HUDContextMenuButton>();

        return menuButtons;
    }

    /// <summary>
    /// Info comes first. Level up and level down are added when the object is upgradable, and Move
    /// when it is draggable. The gate toggle here ignores both the gate level limit and the
    /// storage-name check used by the in-game list.
    /// </summary>
    List<HUDContextMenuButton> GetContextMenuButtonsEditorMode()
    {
        List<HUDContextMenuButton> menuButtons = new List<HUDContextMenuButton>();

        bool isDraggable        = m_draggableComponent    != null && m_draggableComponent.IsDraggable;

		// Edit
		menuButtons.Add(HUDContextMenuButton.Instantiate(this,                      INFO_BUTTON_NAME));
        
        if (m_upgradableComponent != null)
        {
            menuButtons.Add(HUDContextMenuButton.Instantiate(m_upgradableComponent,     "LevelUpButton"));
            menuButtons.Add(HUDContextMenuButton.Instantiate(m_upgradableComponent,     "LevelDownButton"));
        }

        if (isDraggable)
        {
            menuButtons.Add(HUDContextMenuButton.Instantiate(m_draggableComponent,      "MoveButton"));
        }

        DefenderBuildingBehaviour defenderComponent = GetComponent<DefenderBuildingBehaviour>();
        if (defenderComponent != null)
        {
            HUDContextMenuButton button = HUDContextMenuButton.Instantiate(defenderComponent, "ChangeDefendersButton");
            menuButtons.Add(button);
        }

        AttackOwnCityBehaviour ownCityComponent = GetComponent<AttackOwnCityBehaviour>();
        if (ownCityComponent != null)
        {
            menuButtons.Add(HUDContextMenuButton.Instantiate(ownCityComponent, "InspectButton"));
        }

        if (isDraggable)
        {
            BuildingItemModel model = Model as BuildingItemModel;
            if (model != null)
            {
                if (model.hasGate)
                {
                    menuButtons.Add(HUDContextMenuButton.Instantiate(this, REMOVE_GATE_BUTTON_NAME));
                }
                else
                {
                    menuButtons.Add(HUDContextMenuButton.Instantiate(this, ADD_GATE_BUTTON_NAME));
                }
            }
        }     

        return menuButtons;
    }

    /// <summary>
    /// Builds the list in layers. Construction in progress adds Cancel and Complete for
    /// construction and suppresses all upgrade buttons. Otherwise an upgrade in progress adds
    /// Cancel and Complete, or an available upgrade adds Upgrade. For example, a movable building
    /// with defenders that is mid-upgrade gets Cancel, Complete, Move and ChangeDefenders, and no
    /// Info.
    /// </summary>
    private List<HUDContextMenuButton> GetContextMenuButtons()
	{
		List<HUDContextMenuButton> menuButtons = new List<HUDContextMenuButton>();
		
		bool isPreview 			= false;
		bool isConstructing 	= false;
		bool isUpgrading 		= false;
		
        // Only show other buttons if the building is not under construction
		if(m_constructableComponent != null)
		{
			if(m_constructableComponent.IsPreview == true)
			{
				isPreview = true;
			}
			else if(m_constructableComponent.IsInProgress())
			{
				isConstructing = true;
				menuButtons.Add(HUDContextMenuButton.Instantiate(m_constructableComponent, "CancelButton"));
				menuButtons.Add(HUDContextMenuButton.Instantiate(m_constructableComponent, "CompleteButton", true));
			}				
		}
		
		if(isPreview == false && isConstructing == false && m_upgradableComponent != null)
		{
			if(m_upgradableComponent.IsInProgress())
			{
				isUpgrading = true;
				menuButtons.Add(HUDContextMenuButton.Instantiate(m_upgradableComponent, "CancelButton"));
				menuButtons.Add(HUDContextMenuButton.Instantiate(m_upgradableComponent, "CompleteButton", true));
			}
			else if(m_upgradableComponent.IsUpgradable())
			{
				menuButtons.Add(HUDContextMenuButton.Instantiate(m_upgradableComponent, "UpgradeButton", false));
			}			
		}
		
		// A preview never gets Move or any gate button, since both depend on this flag.
		bool isDraggable        = isPreview == false && m_draggableComponent    != null && m_draggableComponent.IsDraggable;
		
		if(isDraggable)
		{
			menuButtons.Add(HUDContextMenuButton.Instantiate(m_draggableComponent, "MoveButton"));
		}
		
		DefenderBuildingBehaviour defenderComponent = GetComponent<DefenderBuildingBehaviour>();
		if(defenderComponent != null)
		{   
			menuButtons.Add(HUDContextMenuButton.Instantiate(defenderComponent, "ChangeDefendersButton"));
		}		

		GuildHallObjectBehaviour guildComponent  = GetComponent<GuildHallObjectBehaviour>(); 
		if(guildComponent != null)
		{
			menuButtons.Add(HUDContextMenuButton.Instantiate(guildComponent, "GuildButton"));
		}

		// Attack own button
		AttackOwnCityBehaviour ownCityComponent = GetComponent<AttackOwnCityBehaviour>();
		if(ownCityComponent != null)
		{
			menuButtons.Add(HUDContextMenuButton.Instantiate(ownCityComponent, "InspectButton"));
		}
		
		// Research appears only when the feature is on, active bonus configs exist for this
		// model's name, and a research component is present.
		if(BuildingResearchHelper.instance.IsEnabled())
		{
			List<ResearchBonusConfig> configs = BuildingResearchHelper.instance.GetActiveBonusConfigs(Model.name);
			if (configs != null && configs.Count > 0)
			{
                ResearchBuildingBehaviour researchComponent = GetComponent<ResearchBuildingBehaviour>();
				if (researchComponent != null)
				{ 
					menuButtons.Add(HUDContextMenuButton.Instantiate(researchComponent, "ResearchButton"));
				}
			}
		}

		if (BuildingCraftingManager.IsEnabled())
		{
			CraftingBuildingBehaviour craftingComponent = GetComponent<CraftingBuildingBehaviour>();
			if (craftingComponent != null)
			{
				HUDContextMenuButton contextButton = HUDContextMenuButton.Instantiate(craftingComponent, "CraftingButton");
				menuButtons.Add(contextButton);

				BuildingItemModel buildingModel = m_model as BuildingItemModel;
				if (buildingModel != null)
				{
					// The dot is set twice on the same button. The first call depends on a
					// finished recipe. The second call depends on the crafting tutorial not being
					// done while recipes are available, and uses yellow.
					UIUtil.SetNotificationDotVisibility(contextButton.gameObject, BuildingCraftingManager.IsRecipeFinished(buildingModel));
					bool showNotificationDot = !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("ContextualFTUEBuildingCraftingDone") && BuildingCraftingManager.HasRecipesAvailable(buildingModel);
					UIUtil.SetNotificationDotVisibility(contextButton.gameObject, showNotificationDot, Color.yellow, true);
				}
			}
		}

		// The info button goes first
		if (isPreview == false && isConstructing == false && isUpgrading == false)
		{
			// Inserted at index 0 so Info leads the list. It is left out during preview,
			// construction or upgrade.
			menuButtons.Insert(0, HUDContextMenuButton.Instantiate(this, INFO_BUTTON_NAME));
		}

        if (isDraggable)
        {
            BuildingItemModel model = Model as BuildingItemModel;
            // Names containing _storage get no gate button. A building that has a gate gets
            // Remove. One without a gate gets the disabled lock button once the level limit is
            // reached, and Add otherwise.
            if (model != null && model.name.Contains("_storage") == false)
            {
                if (model.hasGate)
                {
                    menuButtons.Add(HUDContextMenuButton.Instantiate(this, REMOVE_GATE_BUTTON_NAME));
                }
                else
                {
                    if (GateHelper.instance.HasReachedLevelLimit())
                    {
                        menuButtons.Add(HUDContextMenuButton.Instantiate(this, MAXED_GATE_BUTTON_NAME));
                    }
                    else
                    {
                        menuButtons.Add(HUDContextMenuButton.Instantiate(this, ADD_GATE_BUTTON_NAME));
                    }
                }
            }
        }     

        return menuButtons;
	}

	/// <summary>
	/// Hides the menu only when it is showing for this object, so deselecting one object can't
	/// close another object's menu.
	/// </summary>
	private void HideContextMenu()
	{
		if (HUDManager.instance && HUDManager.instance.isContextMenuVisible && HUDManager.instance.contextMenuSelectedItem == gameObject)
		{
			HUDManager.instance.HideContextMenu();
		}
	}

	/// <summary>
	/// Hides and shows again so the list reflects changed state, such as Add and Remove swapping
	/// after a gate toggle.
	/// </summary>
	public void RefreshContextMenu()
	{
		HideContextMenu();
		ShowContextMenu();
	}
	
	#endregion
	
	#region Selection Border

	/// <summary>
	/// Creates the border only once and places it at world height 2, laid flat. Its size is the
	/// footprint times 10; for example, a footprint of 3 gives 30.
	/// </summary>
	private void ShowSelectionBorder()
	{
		GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(gameObject, false);
		if(footprint != null)
		{
            if (m_selectionBorder == null)
            {
                GameObject newObj = GameObjectUtil.InstantiateGameObject("gui/widgets/GridSelectionBorder");
                if (newObj != null)
                {
                    newObj.transform.SetParent(transform);
                    newObj.transform.position = new Vector3(transform.position.x, 2.0f, transform.position.z);
                    newObj.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));

                    m_selectionBorder = GameObjectUtil.GetComponent<GridSelectionBorder>(newObj, false);
                    if (m_selectionBorder)
                    {
                        float footprintOffset = footprint.FootprintSize * 10;
                        m_selectionBorder.SetSize(footprintOffset);

                        bool isDraggable = false;
                        if (m_sceneControls && m_sceneControls.areItemsDraggable && m_draggableComponent && m_draggableComponent.IsDraggable)
                        {
                            isDraggable = true;
                        }

                        m_selectionBorder.isDraggable = isDraggable;
                    }
                }
            }
		}
	}

	private void HideSelectionBorder()
	{
		if (m_selectionBorder)
		{
			Destroy(m_selectionBorder.gameObject);
			m_selectionBorder = null;
		}
	}

	/// <summary>
	/// Recomputes only the draggable flag of an existing border. It does nothing when no border
	/// exists.
	/// </summary>
	public void RefreshSelectionBorder()
	{
		if (m_selectionBorder)
		{
			bool isDraggable = false;
			if (m_sceneControls && m_sceneControls.areItemsDraggable && m_draggableComponent && m_draggableComponent.IsDraggable)
			{
				isDraggable = true;
			}

			m_selectionBorder.isDraggable = isDraggable;
		}
	}
	
	#endregion
	
	#region Range Indicator

	/// <summary>
	/// The circle sits at world height 7.5, laid flat. sizeDelta takes the diameter, so a radius of
	/// 15 gives 30 by 30.
	/// </summary>
	private void ShowRangeIndicator()
	{
		if(m_rangeIndicator == null && m_rangeRadius >= 0)
		{
			m_rangeIndicator = GameObjectUtil.InstantiateGameObject("gui/widgets/AggroCircle");
			if(m_rangeIndicator != null)
			{
				m_rangeIndicator.transform.SetParent(transform);
				m_rangeIndicator.transform.position = new Vector3(transform.position.x, 7.5f, transform.position.z);
				m_rangeIndicator.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));

				RectTransform rt = m_rangeIndicator.GetComponent<RectTransform>();
				
				rt.sizeDelta = new Vector2(m_rangeRadius * 2, m_rangeRadius * 2);
			}
		}
	}
	
	private void HideRangeIndicator()
	{
		if(m_rangeIndicator != null)
		{
			Destroy(m_rangeIndicator);
			m_rangeIndicator = null;
		}
	}

	#endregion
	
	#region Pulse
	
	/// <summary>
	/// The tiles are kept in m_groundTiles so that StopPulse stops the same tiles that started.
	/// Children on layer 8 pulse too.
	/// </summary>
	private void StartPulse()
	{
		if(GridDecoratorManager.instance)
		{
            GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(gameObject, false);
			if (footprint != null && GridDecoratorManager.instance)
			{
                m_groundTiles = GridDecoratorManager.instance.GetTilesAt(m_model.coords, footprint.FootprintSize);
				foreach(GameObject obj in m_groundTiles)
				{
					SelectionUtil.StartPulse(obj);
				}

				List<Transform> childrenForScaling = TransformUtil.FindChildrenWithLayer(gameObject, 8);
				foreach(Transform child in childrenForScaling)
				{
					SelectionUtil.StartPulse(child.gameObject);
				}
			}
		}
	}
	
	private void StopPulse()
	{
		// Children stop pulsing only when tiles were collected, which matches StartPulse: it
		// pulses children only after collecting tiles.
		if(m_groundTiles != null)
		{
			foreach(GameObject tile in m_groundTiles)
			{
				SelectionUtil.StopPulse(tile);
			}
			
			List<Transform> childrenForScaling = TransformUtil.FindChildrenWithLayer(gameObject, 8);
			foreach(Transform child in childrenForScaling)
			{
				SelectionUtil.StopPulse(child.gameObject);
			}
		}
	}
	#endregion

    /// <summary>
    /// After the model changes, a ChangeGate item transaction is queued and the road gates are
    /// refreshed. The menu is then rebuilt so Add and Remove swap, and the on or off clip plays.
    /// </summary>
    private void ChangeGateState(bool hasGate)
    {
        BuildingItemModel buildingModel = Model as BuildingItemModel;
        buildingModel.hasGate = hasGate;

        TransactionManager.instance.AddTransaction(new ItemTransaction("ChangeGate", Model));
        RoadManager.instance.RefreshGates();
        RefreshContextMenu();
        AudioClipName audioClip = hasGate ? AudioClipName.BuildingToggleGateOn : AudioClipName.BuildingToggleGateOff;
        UltraSoundManager.instance.PlayClip(audioClip);
    }

	/// <summary>
	/// Locked while any tutorial is active, unless that tutorial's selectable target is this
	/// object.
	/// </summary>
	private bool IsFTUELocked()
	{
		if(FTUEManager.instance.IsAnyFTUEActive() && FTUEManager.instance.ftueSelectable != this)
		{
			return true;
		}

		return false;
	}
}
