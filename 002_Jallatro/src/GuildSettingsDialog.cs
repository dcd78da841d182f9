/*
 * Creates a new guild or edits the current one in a single dialog. Populate picks the mode and
 * points the inherited accept button at the create or the save button, and it must run before any
 * click because it sets m_mode and m_guildModel. In Create mode, a click buys the configured
 * creation cost and OnPurchase sends CreateGuild; a warning result refunds the cost, and success
 * reopens the dialog in Edit mode on the new guild. In Edit mode, a click copies the fields into
 * the guild model, sends EditGuild and backs out, and OnSaveGuild later repopulates from that
 * model.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GuildSettingsDialog : BaseDialog
{
  public enum Mode
  {
    Create,
    Edit
  }

  public InputField nameInputField;
  public InputField messageInputField;
  public InputField requiredUserLevelInputField;
  public Toggle inviteOnlyToggle;

  public Button createButton;
  public Text createButtonText;
  public Button saveButton;
  public Text saveButtonText;
  public GridLayoutGroup resourceCostGrid;
  public GameObject resourceGridItemPrefab;

  /// <summary>
  /// Create until Populate sets the mode.
  /// </summary>
  private Mode m_mode = Mode.Create;
  /// <summary>
  /// The guild being edited; null in Create mode.
  /// </summary>
  private GuildModel m_guildModel;

  public override void OnAcceptButtonClick()
  {
    if (m_mode == Mode.Create)
    {
      var guildsConfig = GuildHelper.instance.GetConfig();

      if (guildsConfig != null)
      {
        AnalyticsHelper.TrackEconomyEventStart("Create Guild", "Guild Dialog", "Create guild");
        PurchaseHelper.Purchase(guildsConfig.creationResourceCosts, OnPurchase);
      }
    }
    else
    {
      // Writes the edits into the held model before the server answers.
      m_guildModel.message = messageInputField.text;
      m_guildModel.requiredUserLevel = GetRequiredUserLevel();
      m_guildModel.inviteOnly = inviteOnlyToggle.isOn;
      GuildManager.instance.EditGuild(m_guildModel.message, m_guildModel.requiredUserLevel, m_guildModel.inviteOnly, OnSaveGuild);

      m_refreshDialogOnBack = true;
      // Closes right after sending; OnSaveGuild still runs when the result arrives.
      Back();
    }
  }

  public void OnNameInputFieldValueChange()
  {
    var guildsConfig = GuildHelper.instance.GetConfig();

    if (guildsConfig != null)
    {
      // Length is not trimmed, so spaces count toward nameMinLength.
      SetAcceptButtonInteractable(nameInputField.text.Length >= guildsConfig.nameMinLength);
    }
  }

  /// <summary>
  /// Keeps the field to a number no higher than the max user level: with a max of 50, typing 75
  /// becomes 50, and any text that does not parse is cleared.
  /// </summary>
  public void OnRequiredUserLevelInputFieldValueChange()
  {
    var level = 0;

    if (int.TryParse(requiredUserLevelInputField.text, out level))
    {
      var maxLevel = UserHelper.instance.GetMaxLevel();

      if (level > maxLevel)
      {
        requiredUserLevelInputField.text = maxLevel.ToString();
      }
    }
    else
    {
      requiredUserLevelInputField.text = string.Empty;
    }
  }

  private int GetRequiredUserLevel()
  {
    var level = 0;

    // Empty or unparseable text gives level 1; "12" gives 12.
    return int.TryParse(requiredUserLevelInputField.text, out level) ? level : 1;
  }

  private void OnPurchase()
  {
    GuildManager.instance.CreateGuild(nameInputField.text, messageInputField.text, GetRequiredUserLevel(), inviteOnlyToggle.isOn, OnCreateGuild);
    // Selectables stay locked until OnCreateGuild re-enables them.
    DisableAllSelectableComponents(true, true);
  }

  private void OnCreateGuild(TransactionResult result)
  {
    ReenableSelectableComponents();

    // A warning result is treated as a failed creation, and the configured creation cost is added
    // back to the player's resources.
    if (!result.isWarning)
    {
      // Repopulate
      m_refreshDialogOnBack = true;
      // Switches to Edit mode on the guild the helper now returns.
      Populate(Mode.Edit, GuildHelper.instance.GetGuild());
    }
    else
    {
      // Refund
      var guildsConfig = GuildHelper.instance.GetConfig();

      if (guildsConfig != null)
      {
        ResourceHelper.instance.AddAmounts(guildsConfig.creationResourceCosts, false, true);
      }
    }
  }

  private void OnSaveGuild(TransactionResult result)
  {
    m_refreshDialogOnBack = true;
    ReenableSelectableComponents();
    Populate(Mode.Edit, m_guildModel);
  }

  /// <summary>
  /// Applies the name and message character limits from config, then sets the fields for the mode.
  /// Create clears the name and message, sets the level to "1", turns invite-only off and lists the
  /// creation costs. Edit fills the fields from the model and locks the name. Edit with no model
  /// only logs a warning and leaves the buttons and fields unchanged.
  /// </summary>
  public void Populate(Mode mode, GuildModel model = null)
  {
    m_mode = mode;
    m_guildModel = model;

    var guildsConfig = GuildHelper.instance.GetConfig();

    if (guildsConfig != null)
    {
      // Name input
      if (nameInputField)
      {
        nameInputField.characterLimit = guildsConfig.nameMaxLength;
      }

      // Message input
      if (messageInputField)
      {
        messageInputField.characterLimit = guildsConfig.messageMaxLength;
      }
    }

    if (m_mode == Mode.Create)
    {
      // Accept button
      acceptButton = createButton;
      acceptButtonText = createButtonText;
      SetAcceptButtonInteractable(false);

      // Create button
      if (createButton)
      {
        createButton.gameObject.SetActive(true);
      }

      // Save button
      if (saveButton)
      {
        saveButton.gameObject.SetActive(false);
      }

      // Resource cost grid
      if (resourceCostGrid)
      {
        GameObjectUtil.DestroyChildren(resourceCostGrid.gameObject);

        if (resourceGridItemPrefab && guildsConfig != null)
        {
          // One grid item per creation cost, showing the resource icon and the amount.
          foreach (var keyValuePair in guildsConfig.creationResourceCosts)
          {
            var itemObject = UIUtil.AddChild(resourceCostGrid.gameObject, resourceGridItemPrefab);
            var iconAndLabel = GameObjectUtil.GetComponent<IconAndLabelBehaviour>(itemObject, false);

            if (iconAndLabel != null)
            {
              iconAndLabel.icon.sprite = SpriteHelper.instance.GetResourceIconSprite(keyValuePair.Key);
              iconAndLabel.labelText = keyValuePair.Value.ToString();
            }
          }
        }
      }

      // Name input
      if (nameInputField)
      {
        nameInputField.text = string.Empty;
      }

      // Required user level input
      if (requiredUserLevelInputField)
      {
        requiredUserLevelInputField.text = "1";
      }

      // Invite only toggle
      if (inviteOnlyToggle)
      {
        inviteOnlyToggle.isOn = false;
      }

      // Message input
      if (messageInputField)
      {
        messageInputField.text = string.Empty;
      }
    }
    else if (m_guildModel != null)
    {
      // Accept button
      acceptButton = saveButton;
      acceptButtonText = saveButtonText;

      // Save button
      if (saveButton)
      {
        saveButton.gameObject.SetActive(true);
      }

      // Create button
      if (createButton)
      {
        createButton.gameObject.SetActive(false);
      }

      // Name input
      if (nameInputField)
      {
        nameInputField.text = m_guildModel.name;
        nameInputField.interactable = false;
      }

      // Required user level input
      if (requiredUserLevelInputField)
      {
        requiredUserLevelInputField.text = m_guildModel.requiredUserLevel.ToString();
      }

      // Invite only toggle
      if (inviteOnlyToggle)
      {
        inviteOnlyToggle.isOn = m_guildModel.inviteOnly;
      }

      // Message input
      if (messageInputField)
      {
        messageInputField.text = m_guildModel.message;
      }
    }
    else
    {
      Debug.LogWarning("A guild model is required for Edit mode.");
    }
  }
}
