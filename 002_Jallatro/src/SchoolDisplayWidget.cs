/*
 * Shows which schools an item belongs to, and optionally the schools they are strong and weak
 * against. It does this by turning on prebuilt child objects whose names match the school names.
 * Awake hides every child, and Populate turns on the ones that match the item's schools.
 */
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SchoolDisplayWidget : MonoBehaviour
{
    public GridLayoutGroup affinityGrid;

    public GameObject strongContainer;

    public GridLayoutGroup strongGrid;

    public GameObject weakContainer;

    public GridLayoutGroup weakGrid;


    public void Awake()
    {
        GameObjectUtil.SetChildrenActive(gameObject, false, false);
    }

    public void Populate(string name, bool showStrongWeak)
    {
        // When schools are disabled or the item has none, Populate returns early and the widget
        // stays hidden from Awake.
        if (!SchoolUtil.AreSchoolsEnabled()) return;

        string[] schools = ItemUtil.GetItemSchools(name);
        if (schools == null)
            return;

        GameObjectUtil.SetChildrenActive(gameObject, true, false);
        GameObjectUtil.SetChildrenActive(affinityGrid.gameObject, false, false);

        // These lists can repeat a school when several of the item's schools share a matchup;
        // turning the same child on twice has no extra effect.
        List<string> strong = new List<string>();
        List<string> weak = new List<string>();

        // show the school icons
        foreach (string school in schools)
        {
            GameObjectUtil.SetChildActive(affinityGrid.gameObject, school, true, false);
            strong.AddRange(SchoolUtil.GetSchoolsStrongAgainst(school));
            weak.AddRange(SchoolUtil.GetSchoolsWeakAgainst(school));
        }

        // Only the containers are hidden when showStrongWeak is false; the grids below are still
        // filled.
        if (strongContainer != null && !showStrongWeak)
            strongContainer.SetActive(false);

        // set up the schools that are strong against
        if (strongGrid != null)
        {
            // Each grid is cleared first, so icons from an earlier Populate call do not stay
            // visible.
            GameObjectUtil.SetChildrenActive(strongGrid.gameObject, false, false);

            foreach (string school in strong)
                GameObjectUtil.SetChildActive(strongGrid.gameObject, school, true, false);
        }

        if (weakContainer != null && !showStrongWeak)
            weakContainer.SetActive(false);

        // set up the schools that are weak against
        if (weakGrid != null)
        {
            GameObjectUtil.SetChildrenActive(weakGrid.gameObject, false, false);

            foreach (string school in weak)
                GameObjectUtil.SetChildActive(weakGrid.gameObject, school, true, false);
        }
    }
}
