/*
 * Lets the player browse guilds in a grid under two tabs. Recommended guilds are cached on
 * GuildManager and fetched when missing, and the last name-search results are kept in
 * m_searchGuildModels. Guild members get only the search view, with the tabs panel and refresh
 * button hidden. Each request disables the dialog's selectables, and a result callback or polling
 * coroutine re-enables them and redraws the grid.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GuildSearchDialog : BaseDialog
{
  // Buttons
  public GameObject tabsPanel;
  public TabButtonBehaviour recommendedTabButton;
  public TabButtonBehaviour searchTabButton;

  // Grid
  public GridLayoutGroup gridLayout;
  public GameObject gridItemPrefab;
  public GameObject refreshButtonPanel;

  // Search
  public GameObject searchPanel;
  public InputField nameInputField;
  public Text messageText;
  /// <summary>
  /// Last name-search results: null before any search or when a result lacks "guilds". They are
  /// reused when switching back to the search tab.
  /// </summary>
  private List<GuildModel> m_searchGuildModels;

  protected override void Start()
  {
    base.Start();

    // Clears leftover grid items before a tab fills the grid.
    Populate();

    if (GuildHelper.instance.IsGuildMember())
    {
      if (tabsPanel)
      {
        tabsPanel.SetActive(false);
        // Only reached when tabsPanel is assigned, so without it a member's dialog has no tab
        // selected.
        ToggleTabButtons(searchTabButton);
      }

      if (refreshButtonPanel)
      {
        refreshButtonPanel.SetActive(false);
      }
    }
    else
    {
      if (tabsPanel)
      {
        tabsPanel.SetActive(true);

        if (recommendedTabButton != null)
        {
          recommendedTabButton.SetTabText(LocalizationHelper.Instance.GetPrefixedText("RecommendedGuilds", "DialogLabel_"));
        }

        if (searchTabButton != null)
        {
          searchTabButton.SetTabText(LocalizationHelper.Instance.GetPrefixedText("SearchGuilds", "DialogLabel_"));
        }

        ToggleTabButtons(recommendedTabButton);
      }
    }

    if (nameInputField)
    {
      nameInputField.text = string.Empty;
    }

    if (messageText)
    {
      messageText.text = string.Empty;
      messageText.gameObject.SetActive(false);
    }

    // Search stays disabled until OnNameInputFieldValueChange sees non-blank text.
    SetAcceptButtonInteractable(false);
  }

  public override void OnUnstack(bool refreshDialog = false)
  {
    base.OnUnstack(refreshDialog);

    if (refreshDialog)
    {
    }
  }

  public override void OnAcceptButtonClick()
  {
    DisableAllSelectableComponents(false, true);
    // The name is trimmed before searching, matching the check that enabled the button.
    GuildManager.instance.SearchGuildsByName(nameInputField.text.Trim(), OnSearchGuildsByNameTransactionResult);
  }

  public void OnRecommendedTabClick()
  {
    ToggleTabButtons(recommendedTabButton);
  }

  public void OnSearchTabClick()
  {
    ToggleTabButtons(searchTabButton);
  }

  /// <summary>
  /// Selects one tab, deselects the other, then shows the chosen tab's panels and grid. An
  /// unassigned tab button simply has its block skipped.
  /// </summary>
  private void ToggleTabButtons(TabButtonBehaviour selectedTabButton)
  {
    if (recommendedTabButton != null)
    {
      recommendedTabButton.selected = (recommendedTabButton == selectedTabButton);

      if (recommendedTabButton.selected)
      {
        if (refreshButtonPanel)
        {
          refreshButtonPanel.SetActive(true);
        }

        if (searchPanel)
        {
          searchPanel.SetActive(false);
        }

        if (GuildManager.instance.recommendedGuilds == null)
        {
          // Request new guilds
          GuildManager.instance.GetRecommendedGuilds(null);
          // Started by name, so renaming OnRecommendedGuildsAvailable breaks this call without a
          // compile error.
          StartCoroutine("OnRecommendedGuildsAvailable");
          // Clears the grid while waiting; with text in the name field, this also shows the
          // not-found message.
          PopulateGrid(null);
          DisableAllSelectableComponents(false, true);
        }
        else
        {
          PopulateGrid(GuildManager.instance.recommendedGuilds);
        }
      }
    }

    if (searchTabButton != null)
    {
      searchTabButton.selected = (searchTabButton == selectedTabButton);

      if (searchTabButton.selected)
      {
        if (refreshButtonPanel)
        {
          refreshButtonPanel.SetActive(false);
        }

        if (searchPanel)
        {
          searchPanel.SetActive(true);
        }

        PopulateGrid(m_searchGuildModels);
      }
    }
  }

  /// <summary>
  /// Checks every 0.1 seconds until the manager reports the recommended request finished. It then
  /// unlocks the dialog and shows whatever list was cached, which may be null.
  /// </summary>
  private IEnumerator OnRecommendedGuildsAvailable()
  {
    while (GuildManager.instance.getRecommendedGuildsTransactionPending)
    {
      yield return new WaitForSeconds(0.1f);
    }

    ReenableSelectableComponents();
    PopulateGrid(GuildManager.instance.recommendedGuilds);
  }

  public void OnRefreshButtonClick()
  {
    // Clicks while a request is already pending are ignored.
    if (!GuildManager.instance.getRecommendedGuildsTransactionPending)
    {
      GuildManager.instance.GetRecommendedGuilds(OnGetRecommendedGuildsTransactionResult);
      PopulateGrid(null);
      DisableAllSelectableComponents(false, true);
    }
  }

  private void OnGetRecommendedGuildsTransactionResult(TransactionResult result)
  {
    ReenableSelectableComponents();
    PopulateGrid(GuildManager.instance.recommendedGuilds);
  }

  public void OnNameInputFieldValueChange()
  {
    // A field holding only spaces disables the button, while " a " enables it.
    SetAcceptButtonInteractable(nameInputField.text.Trim().Length >= 1);
  }

  private void OnSearchGuildsByNameTransactionResult(TransactionResult result)
  {
    ReenableSelectableComponents();

    var resultData = result.data as Dictionary<string, object>;

    if (resultData != null && resultData.ContainsKey("guilds"))
    {
      m_searchGuildModels = resultData["guilds"] as List<GuildModel>;
    }
    else
    {
      m_searchGuildModels = null;
    }

    PopulateGrid(m_searchGuildModels);
  }

  public void Populate()
  {
    if (gridLayout)
    {
      GameObjectUtil.DestroyChildren(gridLayout.gameObject);
    }
  }

  /// <summary>
  /// Rebuilds the grid from the given list and sorts that list in place with its default ordering,
  /// so the caller's list, including GuildManager's cached recommendations, is reordered. Null or
  /// empty input leaves the grid empty and, if the name field has text, shows the not-found
  /// message; otherwise the message keeps its previous state.
  /// </summary>
  protected void PopulateGrid(List<GuildModel> guildModels)
  {
    if (gridLayout && gridItemPrefab)
    {
      GameObjectUtil.DestroyChildren(gridLayout.gameObject);

      if (guildModels != null && guildModels.Count > 0)
      {
        guildModels.Sort();

        foreach (var guildModel in guildModels)
        {
          var gridItemObject = UIUtil.AddChild(gridLayout.gameObject, gridItemPrefab);
          var gridItem = GameObjectUtil.GetComponent<GuildGridItem>(gridItemObject, false);

          if (gridItem)
          {
            gridItem.Populate(guildModel);
          }
        }

        // Sizes the grid to the number of items just added.
        UIUtil.FitGridToContents(gridLayout, guildModels.Count);

        if (messageText)
        {
          messageText.gameObject.SetActive(false);
        }
      }
      else if (messageText && !string.IsNullOrEmpty(nameInputField.text))
      {
        messageText.gameObject.SetActive(true);
        var args = new Dictionary<string, string>
        {
          ["name"] = nameInputField.text
        };
        messageText.text = LocalizationHelper.Instance.GetText("GuildSearchDialog_GuildNotFound", args);
      }
    }
  }
}
