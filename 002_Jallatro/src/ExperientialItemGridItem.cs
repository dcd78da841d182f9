using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Item grid item for general displaying of items, with information , preview, rank, and skill up
/// </summary>
public class ExperientialItemGridItem : MonoBehaviour
{
    /// <summary>
    /// Action types for the item grid item when clicked
    /// </summary>
    public enum Action
    {
        None,
        Callback,
        Info,
        Preview,
        LevelUp,
        RankUp,
        SkillUp
    };

    /// <summary>
    /// Action to be performed when grid item is clicked
    /// </summary>
    public Action clickAction = Action.Info;

    /// <summary>
    /// School container
    /// </summary>
    public GameObject school;

    /// <summary>
    /// Container that has rarity icons, shown/hidden from the class
    /// </summary>
    public GameObject backgroundContainer;

    /// <summary>
    /// Large display of the item icon
    /// </summary>
    public Image iconLarge;

    /// <summary>
    /// Small display of the item icon, ex. a unit on a resouce equipment
    /// </summary>
    public Image iconSmall;

    /// <summary>
    /// Contents to be replaced with the display name of the item
    /// </summary>
    public Text nameText;

    /// <summary>
    /// Optional image to be shown around the grid item for when its selected, for list UI
    /// </summary>
    public Image selectedEffect;

    /// <summary>
    /// Display of the item category icon
    /// </summary>
    public Image categoryIcon;

    /// <summary>
    /// Display of the item category background
    /// </summary>
    public Image categoryBackground;

    /// <summary>
    /// Loading spinner
    /// </summary>
    public GameObject loadingSpinner;

    /// <summary>
    /// Close button
    /// </summary>
    public GameObject closeButton;

    /// <summary>
    /// Larger text for special display
    /// </summary>
    public Text textLarge;

    /// <summary>
    /// Item button to perform an action
    /// </summary>
    public Button button;

    /// <summary>
    /// Button to perform an action that adds the item
    /// </summary>
    public Button addButton;

    /// <summary>
    /// Button to perform an action to remove the item
    /// </summary>
    public Button removeButton;

    /// <summary>
    /// Rank display
    /// </summary>
    public RankStarsBehaviour rankStars;

    /// <summary>
    /// Delegate for button click callback.
    /// </summary>
    /// <param name="gridItem">Clicked grid item.</param>
    public delegate void ButtonClickDelegate(ExperientialItemGridItem gridItem);

    /// <summary>
    /// Occurs when on click event.
    /// </summary>
    public event ButtonClickDelegate clickListeners;
    public event ButtonClickDelegate addButtonClickListeners;
    public event ButtonClickDelegate removeButtonClickListeners;

    private IEnumerator m_asyncPopulate;

    /// <summary>
    /// Populated data model
    /// </summary>
    protected ExperientialItemModel m_model;

    /// <summary>
    /// Interactable state
    /// </summary>
    protected bool m_interactable;

    /// <summary>
    /// Selected state
    /// </summary>
    protected bool m_isSelected;

    /// <summary>
    /// Addable state
    /// </summary>
    protected bool m_isAddable;

    /// <summary>
    /// Removeable state
    /// </summary>
    protected bool m_isRemoveable;

    /// <summary>
    /// Readonly access to data model
    /// </summary>
    /// <value>The model.</value>
    public ExperientialItemModel model
    {
        get { return m_model; }
    }

    /// <summary>
    /// Get or set interactable state
    /// </summary>
    /// <value><c>true</c> if interactable; otherwise, <c>false</c>.</value>
    public bool interactable
    {
        get
        {
            return m_interactable;
        }
        set
        {
            m_interactable = value;

            if (button)
            {
                button.interactable = value;
            }

            if (addButton)
            {
                addButton.interactable = m_interactable;
            }

            if (removeButton)
            {
                removeButton.interactable = m_interactable;
            }
        }
    }

    /// <summary>
    /// Get or set selected state
    /// </summary>
    /// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
    public bool isSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            m_isSelected = value;

            if (selectedEffect)
            {
                selectedEffect.gameObject.SetActive(m_isSelected);
            }
        }
    }

    /// <summary>
    /// Get or set addable state, showing the add button and invoking the add delegate
    /// </summary>
    /// <value><c>true</c> if is addable; otherwise, <c>false</c>.</value>
    public bool isAddable
    {
        get
        {
            return m_isAddable;
        }
        set
        {
            m_isAddable = value;

            if (addButton)
            {
                addButton.gameObject.SetActive(m_isAddable);
            }
        }
    }

    /// <summary>
    /// Get or set removeable state, showing the remove button and invoking the remove delegate
    /// </summary>
    /// <value><c>true</c> if is removeable; otherwise, <c>false</c>.</value>
    public bool isRemoveable
    {
        get
        {
            return m_isRemoveable;
        }
        set
        {
            m_isRemoveable = value;

            if (removeButton)
            {
                removeButton.gameObject.SetActive(m_isRemoveable);
            }
        }
    }

    protected virtual void Awake()
    {
        ShowMessage(string.Empty);

        if (backgroundContainer == null)
        {
            Transform backgroundTransform = TransformUtil.FindInChildren(transform, "Background");

            if (backgroundTransform != null)
            {
                backgroundContainer = backgroundTransform.gameObject;
            }
        }

        if (school)
        {
            school.gameObject.SetActive(false);
        }

        if (loadingSpinner != null)
	    {
            loadingSpinner.SetActive(true);
	    }
    }

    /// <summary>
    /// Handle click by performing an action required
    /// </summary>
    public virtual void OnClick()
    {
        switch(clickAction)
        {
            case Action.None:
                {
                    break;
                }
            case Action.Callback:
                {
                    if (clickListeners != null)
                    {
                        clickListeners(this);
                    }
                    break;
                }
            case Action.Info:
                {
                    ShowInfo();
                    break;
                }
            case Action.Preview:
                {
                    ShowPreview();
                    break;
                }
            case Action.LevelUp:
                {
                    ShowLevelUp();
                    break;
                }
            case Action.RankUp:
                {
                    ShowRankUp();
                    break;
                }
            case Action.SkillUp:
                {
                    ShowSkillUp();
                    break;
                }
        }
    }

    /// <summary>
    /// Handle add button click
    /// </summary>
    public virtual void OnAddButtonClick()
    {
        if (addButtonClickListeners != null)
        {
            addButtonClickListeners(this);
        }
    }

    /// <summary>
    /// Handle remove button click
    /// </summary>
    public virtual void OnRemoveButtonClick()
    {
        if (removeButtonClickListeners != null)
        {
            removeButtonClickListeners(this);
        }
    }

    /// <summary>
    /// Populate the GridItem with the showed items properties
    /// </summary>
    /// <param name="model">Experiential item model</param>
    public virtual void Populate(ExperientialItemModel model)
    {
        Populate(model, 0);
    }

    /// <summary>
    /// Populate the GridItem with the showed items properties
    /// </summary>
    /// <param name="model">Experiential item model</param>
    /// <param name="delay">Delay when loading icon</param>
    public void Populate(ExperientialItemModel model, float delay)
    {
        if(m_asyncPopulate != null)
        {
            DialogManager.instance.StopCoroutine(m_asyncPopulate);
        }

        m_asyncPopulate = PopulateAsync(model, delay);
        DialogManager.instance.StartCoroutine(m_asyncPopulate);
    }

    /// <summary>
    /// Populate the GridItem with the showed items properties, asynchronously.  Items load sequentially so it looks cleaner 
    /// </summary>
    /// <param name="model">Experiential item data</param>
    ///<param name="delay">Delay when loading icon</param>
    public IEnumerator PopulateAsync(ExperientialItemModel model, float delay)
    {
        m_model = model;

        if (nameText)
        {
            nameText.text = (m_model != null) ? LocalizationHelper.Instance.GetItemName(m_model.name) : string.Empty;
        }

        if (rankStars)
        {
            if (m_model != null)
            {
                rankStars.Initialize(m_model, true);
            }
            rankStars.gameObject.SetActive(m_model != null);
        }

        //school indicator
        if (school)
        {
            school.gameObject.SetActive(true);
            GameObjectUtil.SetChildrenActive(school, false);

            if (SchoolUtil.AreSchoolsEnabled() && m_model != null)
            {
                string[] schoolNames = ItemUtil.GetItemSchools(m_model.name);

                if (schoolNames != null)
                {
                    foreach (string schoolName in schoolNames)
                    {
                        GameObject schoolObject = GameObjectUtil.FindChild(school, schoolName);

                        if (schoolObject != null)
                        {
                            schoolObject.SetActive(true);
                        }
                    }
                }
            }
        }

        // icon background
        if(backgroundContainer != null)
        {
            ItemRarity rarity = (m_model != null) ? ItemUtil.GetItemRarity(m_model.name) : ItemRarity.Default;

            for (int j = 0; j < backgroundContainer.transform.childCount; j++)
            {
                GameObject backgroundChild = backgroundContainer.transform.GetChild(j).gameObject;
                backgroundChild.SetActive(backgroundChild.name == rarity.ToString());
            }

            if (categoryBackground != null)
            {
                string rarityString = rarity.ToString();
                if (rarity == ItemRarity.Default)
                {
                    rarityString = "Common";
                }
                categoryBackground.sprite = SpriteHelper.instance.LoadSprite("gui/icons/itemcategories/ItemCategory" + rarityString + "Background");
            }
        }

        isSelected = false;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // item categories
        if (categoryIcon)
        {
            if (m_model != null)
            {
                categoryIcon.sprite = SpriteHelper.instance.GetItemCategoryIcon(m_model);
                categoryIcon.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                categoryIcon.transform.parent.gameObject.SetActive(false);
            }
        }

        if(iconLarge)
        {
            if(m_model != null)
            {
                iconLarge.sprite = SpriteHelper.instance.GetItemIcon(m_model);

                if (QualitySettingsUtil.IsLowEndDevice())
                {
                    Shadow[] shadows = iconLarge.gameObject.GetComponents<Shadow>();

                    foreach (Shadow shadow in shadows)
                    {
                        Destroy(shadow);
                    }
                }
            }
            iconLarge.gameObject.SetActive(m_model != null);
        }
            
        if(iconSmall)
        {
            UnitItemModel unitModel = null;

            if (m_model != null)
            {
                unitModel = ItemHelper.instance.GetUnit(m_model as EquipmentItemModel);

                if (unitModel != null)
                {
                    iconSmall.sprite = SpriteHelper.instance.GetItemIcon(unitModel);
                }
            }

            iconSmall.gameObject.SetActive(unitModel != null);
        }

        if (loadingSpinner != null)
        {
            loadingSpinner.SetActive(false);
        }

        m_asyncPopulate = null;
    }

    /// <summary>
    /// Show a message either in the center of the grid item or the name area
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="color">Message text color</param>
    public void ShowMessage(string message, Color? color = null)
    {
        if(textLarge != null)
        {
            textLarge.text = message;
            textLarge.color = (color != null) ? color.Value : Color.white; 
        }
    }

    // ------------------------------------
    // GridItem Types
    // ------------------------------------

    private void ShowInfo()
    {
        if(m_model == null)
        {
            return;
        }

        if (m_model is EquipmentItemModel)
        {
            EquipmentItemInfoDialog info = DialogManager.instance.StackDialog<EquipmentItemInfoDialog>();

            if (info)
            {
                info.Populate((m_model as EquipmentItemModel));
            }
        }
        else if (m_model is UnitItemModel)
        {
            UnitItemInfoDialog info = DialogManager.instance.StackDialog<UnitItemInfoDialog>();

            if (info)
            {
                info.Populate((m_model as UnitItemModel));
            }
        }
    }

    private void ShowPreview()
    {
        if (m_model == null)
        {
            return;
        }

        ItemPreviewDialog itemPreview = DialogManager.instance.StackDialog<ItemPreviewDialog>();

        if (itemPreview != null)
        {
            itemPreview.Populate(m_model.name, m_model.rank);
        }
    }

    private void ShowSkillUp()
    {
        if(m_model == null || (m_model is UnitItemModel) == false)
        {
            return;
        }

        UnitItemInfoDialog info = DialogManager.instance.StackDialog<UnitItemInfoDialog>();

        if (info != null)
        {
            info.Populate((m_model as UnitItemModel));
        }
    }

    private void ShowLevelUp()
    {
        ExperientialItemHelper.instance.ShowItemFusionLevelDialog(m_model);
    }

    private void ShowRankUp()
    {
        ExperientialItemHelper.instance.ShowItemFusionRankDialog(m_model);
    }
}
