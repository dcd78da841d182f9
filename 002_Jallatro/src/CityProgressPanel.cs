/*
 * Shows how many new buildings and building upgrades the player has. Both labels start hidden and
 * appear only after Populate, which sets the new-building count right away and starts a coroutine
 * for the upgrade count. That coroutine shows a spinning loading label until the city scene
 * reports it has loaded, then counts upgrades.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Behaviour of an embedded city panel informing players of information about their city.
/// </summary>
public class CityProgressPanel : MonoBehaviour {

    /// <summary>
    /// The upgrades available text field.
    /// </summary>
    public Text upgradesAvailableTexfield;

    /// <summary>
    /// The new buildings available text field.
    /// </summary>
    public Text newBuildingsAvailableTextfield;

    /// <summary>
    /// Hidden so no label shows stale or empty text before Populate fills it.
    /// </summary>
    private void Awake() {
        if(upgradesAvailableTexfield) {
            upgradesAvailableTexfield.gameObject.SetActive(false);
        }

        if(newBuildingsAvailableTextfield) {
            newBuildingsAvailableTextfield.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Populate this instance.
    /// </summary>
    public void Populate() {
        StartCoroutine(CheckForUpgrades());

        // new content available
        if(newBuildingsAvailableTextfield) {
            newBuildingsAvailableTextfield.gameObject.SetActive(true);

            int totalBuildingsUnlocked = ShopHelper.instance.CountBuildingsAvailableInStore();
            if(totalBuildingsUnlocked > 0) {
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                replacements["count"] = totalBuildingsUnlocked.ToString();
                // The singular key is used only for a count of exactly 1.
                string locKey = (totalBuildingsUnlocked == 1) ? "NumBuildingsAvailable_Singular" : "NumBuildingsAvailable";
                newBuildingsAvailableTextfield.text = LocalizationHelper.Instance.GetText(locKey, replacements);
            }
            else {
                // Hides the label's parent, so the whole container disappears when no building is
                // unlocked.
                newBuildingsAvailableTextfield.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator CheckForUpgrades() {

        if(upgradesAvailableTexfield == null) {
            yield break;
        }

        // Outside a UserCitySceneController the coroutine stops and the upgrades label stays
        // hidden.
        UserCitySceneController scene = GameHelper.GetSceneController() as UserCitySceneController;
        if(scene == null) {
            yield break;
        }

        upgradesAvailableTexfield.gameObject.SetActive(true);

        int tickCount = 0;

        // Ticks 1, 2, 3 and 4 show "\", "|", "/" and "-", one step every 0.1 seconds, until the
        // city loads.
        while(!scene.cityLoaded) {
            tickCount++;

            string token = "-";
            if(tickCount % 4 == 1) { token = "\\"; }
            else if(tickCount % 4 == 2) { token = "|"; }
            else if(tickCount % 4 == 3) { token = "/"; }

            upgradesAvailableTexfield.text = LocalizationHelper.Instance.GetText("CityLoading") + " " + token;
            yield return new WaitForSeconds(0.1f);
        }
        
        // Counted only after the city has loaded.
        int upgradesAvailableCount = UpgradeHelper.instance.CalculateUpgradesAvailable();

        Dictionary<string, string> replacements = new Dictionary<string, string>();
        replacements["count"] = upgradesAvailableCount.ToString();
        string locKey = (upgradesAvailableCount == 1) ? "NumBuildingsUpgradeable_Singular" : "NumBuildingsUpgradeable";
        upgradesAvailableTexfield.text = LocalizationHelper.Instance.GetText(locKey, replacements);
    }
    
    /// <summary>
    /// Raises the click event.
    /// </summary>
    public void OnClick() {
        // Closes whatever dialog is on top, not one tied to this panel.
        DialogManager.instance.currentDialog.Close();
    }
}
