/*
 * Puts a tournament panel at the top of mainLayout and refreshes it when the dialog starts.
 * Populate creates the panel from the prefab only when none is assigned, then populates it on
 * every call. Subclasses can override Populate.
 */
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Constants;
using Jallatro.Utils;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class UserTournamentDialog : BaseDialog
{
    //Public Members

    public LayoutGroup mainLayout;
    public GameObject userTournamentPanelPrefab;
    public UserTournamentPanel userTournamentPanel;

    //Protected Methods

    protected override void Start()
    {
        base.Start();
        Populate();
    }

    protected virtual void Populate()
    {
        // Creating the panel needs both the layout and the prefab; after the first call the panel
        // is reused.
        if (!userTournamentPanel && mainLayout && userTournamentPanelPrefab)
        {
            var userTournamentPanelGO = UIUtil.AddChild(mainLayout.gameObject, userTournamentPanelPrefab);
            userTournamentPanelGO.transform.SetAsFirstSibling();
            userTournamentPanel = GameObjectUtil.GetComponent<UserTournamentPanel>(userTournamentPanelGO);
        }
        if (userTournamentPanel)
        {
            userTournamentPanel.Populate();
        }
    }
}
