/*
 * Lets the player edit the saved FilterOption set for one filter id through scene toggles named
 * FilterOption plus the enum member name. Start reads the stored set through
 * ExperientialItemSelectDialog.GetLocalFilter and switches the matching toggles on. The back
 * button rebuilds the set from the toggles that are on, saves it, and flags the base dialog to
 * refresh when the set changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterListDialog : BaseDialog
{
    //============================================================================================================//
    //===================================(                         )================================================//
    //===================================( VARIABLES & DECLARATIONS )================================================//
    //===================================(                         )================================================//
    //============================================================================================================//
    public string filterId;
    /// <summary>
    /// Objects shown only when the filter id is BrowseItems.
    /// </summary>
    public List<GameObject> itemsOnly;

    /// <summary>
    /// The set read at Start, kept so a change can be detected on back.
    /// </summary>
    private FilterOption m_filterOptions;

    protected override void Start()
    {
        base.Start();

        m_filterOptions = ExperientialItemSelectDialog.GetLocalFilter(filterId);

        // We have to set the toggles manually
        foreach (FilterOption option in Enum.GetValues(typeof(FilterOption)))
        {
            // GameObject.Find returns only active objects, so toggles that are inactive at this
            // point are skipped.
            GameObject toggleComponent = GameObject.Find("FilterOption" + option.ToString());
            if (toggleComponent != null)
            {
                Toggle toggle = toggleComponent.GetComponent<Toggle>();
                if (toggle != null)
                {
                    if (ExperientialItemSelectDialog.HasFilterOption(option, m_filterOptions))
                    {
                        // Toggles are only switched on here; those not in the stored set keep the
                        // state they had in the scene.
                        toggle.isOn = true;
                    }
                }
            }
        }

        // Only BrowseItems shows the itemsOnly objects; any other id hides them.
        if(filterId == "BrowseItems")
        {
            enableItems(true);
        }
        else
        {
            enableItems(false);
        }
    }
    
    public void enableItems(bool enable)
    {
        foreach (GameObject go in itemsOnly)
        {
            go.SetActive(enable);
        }
    }

    //============================================================================================================//
    //===================================(                        )=================================================//
    //===================================( INPUT EVENT DECLARATIONS )=================================================//
    //===================================(                        )=================================================//
    //============================================================================================================//

    public override void OnBackButtonClick()
    {
        FilterOption selectedOptions = FilterOption.None;

        foreach (FilterOption option in Enum.GetValues(typeof(FilterOption)))
        {
            // Toggles hidden through itemsOnly are inactive and not found, so their options are
            // left out of the saved set.
            GameObject toggleComponent = GameObject.Find("FilterOption" + option.ToString());
            if (toggleComponent != null)
            {
                Toggle toggle = toggleComponent.GetComponent<Toggle>();
                if (toggle != null && toggle.isOn)
                {
                    selectedOptions |= option;
                }
            }
        }

        // Save the filter options locally
        ExperientialItemSelectDialog.SetLocalFilter(filterId, selectedOptions);

        // Refresh the dialog so we can see the updated results
        if (m_filterOptions != selectedOptions)
        {
            // Must be set before base.OnBackButtonClick runs; the save above happens even when
            // nothing changed.
            m_refreshDialogOnBack = true;
        }

        base.OnBackButtonClick();
    }
}
