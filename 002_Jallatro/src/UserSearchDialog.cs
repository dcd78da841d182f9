/*
 * Searches for players by name and lists the matches as grid items. Start clears the input and
 * message and disables accept, which becomes interactable once the trimmed name has at least one
 * character. Accept disables input and sends the trimmed name to the user manager; the callback
 * takes the "users" list out of the result data, rebuilds the grid, and re-enables input.
 */
using System;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UserSearchDialog : BaseDialog
{
    //Public Members
    public InputField nameInputField;
    public Text messageText;
    public GridLayoutGroup gridLayout;
    public GameObject gridItemPrefab;

    //Protected Methods
    protected override void Start()
    {
        base.Start();
        Populate();
    }

    // called when "accept" button is pressed
    public override void OnAcceptButtonClick()
    {
        DisableAllSelectableComponents(false, true);

        MonoBehaviourSingleton<UserManager>.instance.SearchByUsername(
            nameInputField.text.Trim(), new Transaction.TransactionResultDelegate(OnSearchByUsernameTransactionResult));
    }

    /// <summary>
    /// Whitespace alone counts as empty: "  " leaves accept disabled, and " a " enables it.
    /// </summary>
    public void OnNameInputFieldValueChange()
    {
        SetAcceptButtonInteractable(nameInputField.text.Trim().Length >= 1);
    }

    private void OnSearchByUsernameTransactionResult(TransactionResult result)
    {
        // If the data or the "users" list is missing, the grid and the message keep their previous
        // contents, but input is still re-enabled.
        var data = result.data as Dictionary<string, object>;
        if (data != null &&
            data.ContainsKey("users"))
        {
            var userInfoModels = data["users"] as List<UserInfoModel>;
            if (userInfoModels != null)
            {
                PopulateGrid(userInfoModels);
            }
        }

        ReenableSelectableComponents();
    }

    public void Populate()
    {
        if (nameInputField)
        {
            nameInputField.text = string.Empty;
        }

        if (messageText)
        {
            messageText.text = string.Empty;
        }

        SetAcceptButtonInteractable(false);
    }

    protected void PopulateGrid(List<UserInfoModel> userInfoModels)
    {
        if (gridLayout && gridItemPrefab)
        {
            // Old results are destroyed before any new items are added, including when the new
            // list is empty.
            GameObjectUtil.DestroyChildren(gridLayout.gameObject);

            if (userInfoModels != null && userInfoModels.Count > 0)
            {
                foreach (var userInfoModel in userInfoModels)
                {
                    var itemGO = UIUtil.AddChild(gridLayout.gameObject, gridItemPrefab);
                    var item = GameObjectUtil.GetComponent<UserInfoGridItem>(itemGO);
                    if (item)
                    {
                        item.Populate(userInfoModel);
                    }
                }

                // Adjust grid layout size and scale to fit
                UIUtil.FitGridToContents(gridLayout, userInfoModels.Count);

                if (messageText)
                {
                    messageText.gameObject.SetActive(false);
                }
            }
            else if (messageText)
            {
                messageText.gameObject.SetActive(true);

                var parameters = new Dictionary<string, string>
                {
                    { "username", nameInputField.text }
                };
                messageText.text = LocalizationHelper.Instance.GetText("UserSearchDialog_UserNotFound", parameters);
            }
        }
    }
}
