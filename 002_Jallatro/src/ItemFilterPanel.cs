using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// A minimalist, non-interactable 2D panel to indicate to the player that the item select dialog is being filtered.
/// Pressing the panel will open up the full scrollable filter list dialog.
/// Pressing the little X will cancel all filters.
/// </summary>
public class ItemFilterPanel : MonoBehaviour {

  public Sprite schoolFireIcon;
  public Sprite schoolIceIcon;
  public Sprite schoolArcaneIcon;
  public Sprite schoolLightIcon;
  public Sprite schoolDarkIcon;
  public Sprite rarityCommonIcon;
  public Sprite rarityUncommonIcon;
  public Sprite rarityRareIcon;
  public Sprite rarityEpicIcon;
  public Sprite rarityLegendaryIcon;
  public Sprite rarityMythicIcon;
  public Sprite classMeleeIcon;
  public Sprite classRangedIcon;
  public Sprite classCasterIcon;
  public Sprite classRingIcon;
  public Sprite classAmuletIcon;
  public GameObject noFilter;
  public Text totalShowing;
  public Button cancelButton;
  public GridLayoutGroup filterLayoutGroup;

  public string filterId;

  /// <summary>
  /// Refresh the specified filterMask.
  /// </summary>
  /// <param name="filterMask">Filter mask.</param>
  public void Refresh(FilterOption filterMask, int totalItems = -1) {
    GameObjectUtil.DestroyChildren(filterLayoutGroup.gameObject);

    RefreshFilterView(filterMask, totalItems);
  }

  /// <summary>
  /// Refreshes the filter view.
  /// </summary>
  /// <param name="filterMask">Filter mask.</param>
  private void RefreshFilterView(FilterOption filterMask, int totalItems) {
    if(noFilter != null) {
      noFilter.SetActive(false);
    }

    if(filterMask != FilterOption.None) {
      if(filterLayoutGroup != null) {
        if(HasFlag(FilterOption.SchoolFire, filterMask)) {
          AddFilterIcon(schoolFireIcon);
        }
        if(HasFlag(FilterOption.SchoolArcane, filterMask)) {
          AddFilterIcon(schoolArcaneIcon);
        }
        if(HasFlag(FilterOption.SchoolIce, filterMask)) {
          AddFilterIcon(schoolIceIcon);
        }
        if(HasFlag(FilterOption.SchoolDark, filterMask)) {
          AddFilterIcon(schoolDarkIcon);
        }
        if(HasFlag(FilterOption.SchoolLight, filterMask)) {
          AddFilterIcon(schoolLightIcon);
        }
        if(HasFlag(FilterOption.ClassCaster, filterMask)) {
          AddFilterIcon(classCasterIcon);
        }
        if(HasFlag(FilterOption.ClassMelee, filterMask)) {
          AddFilterIcon(classMeleeIcon);
        }
        if(HasFlag(FilterOption.ClassRanged, filterMask)) {
          AddFilterIcon(classRangedIcon);
        }
        if(HasFlag(FilterOption.RarityLegendary, filterMask)) {
          AddFilterIcon(rarityLegendaryIcon);
        }
        if(HasFlag(FilterOption.RarityMythic, filterMask)) {
          AddFilterIcon(rarityMythicIcon);
        }
        if(HasFlag(FilterOption.RarityEpic, filterMask)) {
          AddFilterIcon(rarityEpicIcon);
        }
        if(HasFlag(FilterOption.RarityRare, filterMask)) {
          AddFilterIcon(rarityRareIcon);
        }
        if(HasFlag(FilterOption.RarityCommon, filterMask)) {
          AddFilterIcon(rarityCommonIcon);
        }
        if(HasFlag(FilterOption.RarityUncommon, filterMask)) {
          AddFilterIcon(rarityUncommonIcon);
        }
        if(HasFlag(FilterOption.ClassAmulet, filterMask)) {
          AddFilterIcon(classAmuletIcon);
        }
        if(HasFlag(FilterOption.ClassRing, filterMask)) {
          AddFilterIcon(classRingIcon);
        }
      }

      if(totalShowing != null && totalItems >= 0) {
        totalShowing.gameObject.SetActive(true);
        totalShowing.text = LocalizationHelper.Instance.GetText("ExperientialItemSelectDialog_Items_FilterPanel_TotalShowing", new Dictionary<string, string>() {
          { "Total", totalItems.ToString() }
        });
      }
      else if(totalShowing != null) {
        totalShowing.gameObject.SetActive(false);
      }

      if(cancelButton != null) {
        cancelButton.gameObject.SetActive(true);
      }
    }
    // NO FILTER --- //
    else {
      if(noFilter != null) {
        noFilter.SetActive(true);
      }
      if(cancelButton != null) {
        cancelButton.gameObject.SetActive(false);
      }

      if(totalShowing != null) {
        totalShowing.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Adds the filter icon.
  /// </summary>
  /// <param name="icon">Icon.</param>
  private void AddFilterIcon(Sprite icon) {
    GameObject iconObject = new GameObject();
    Image iconImage = iconObject.AddComponent<Image>();
    iconImage.sprite = icon;
    UIUtil.AttachChild(filterLayoutGroup.gameObject, iconObject, false);
  }

  /// <summary>
  /// Determines whether the specified filter type has the flag in the specified mask.
  /// </summary>
  /// <returns><c>true</c> if the mask has the type; otherwise, <c>false</c>.</returns>
  /// <param name="filterType">Filter type.</param>
  /// <param name="mask">Mask.</param>
  public bool HasFlag(FilterOption filterType, FilterOption mask) {
    return (mask & filterType) != 0;
  }

  /// <summary>
  /// Raises the filter panel click event.
  /// </summary>
  public void OnFilterPanelClick() {
    FilterListDialog dialog = DialogManager.instance.StackDialog<FilterListDialog>(true);
    dialog.filterId = filterId;
  }

  /// <summary>
  /// Raises the cancel click event.
  /// </summary>
  public void OnCancelClick() {
    ExperientialItemSelectDialog.SetLocalFilter(filterId, FilterOption.None);
    Refresh(FilterOption.None);
  }

}
