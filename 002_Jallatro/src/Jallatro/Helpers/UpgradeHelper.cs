/*
 * Coordinates building upgrades on the grid by scanning GridSystemManager items for
 * UpgradableObjectBehaviour components, either to find the running upgrade, refresh widgets, or
 * count possible upgrades. UpgradeBuilding stores the chosen building in m_selectedUpgrade. If
 * another upgrade is tracked, it first pays to finish that one, with UpgradeSelectedBuilding as
 * the follow-up; otherwise it starts the purchase directly. The purchase callback closes the
 * dialog, tracks the new building as in progress and clears the selection. Only one in-progress
 * upgrade is tracked at a time.
 */
using UnityEngine;
using UnityEngine.Events;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class UpgradeHelper
	{
		// +++ singleton +++

		private static readonly UpgradeHelper m_instance = new UpgradeHelper();
		public static UpgradeHelper instance { get { return m_instance; } }

		// --- singleton ---


		// +++ public +++

		public UpgradableObjectBehaviour upgradeInProgress { get; private set; }

		public void RefreshUpgradeInProgress()
		{
			// With nothing tracked, this adopts the first grid item whose upgrade is running; with
			// something tracked, it only clears it once it has finished. A finished upgrade is
			// therefore cleared on one call, and the next one is found on a later call.
			if (upgradeInProgress == null) {
				if (GridSystemManager.instance && GridSystemManager.instance.items != null) {
					foreach (GameObject item in GridSystemManager.instance.items) {
						UpgradableObjectBehaviour upgradeComponent = item.GetComponent<UpgradableObjectBehaviour>();
						if (upgradeComponent != null && upgradeComponent.IsInProgress()) {
							upgradeInProgress = upgradeComponent;
							break;
						}
					}
				}
			}
			else if(!upgradeInProgress.IsInProgress()) {
				upgradeInProgress = null;
			}
		}

		public void RefreshUpgradeWidgets()
		{
			if (GridSystemManager.instance && GridSystemManager.instance.items != null) {
				// Widgets are refreshed only when the current scene controller is a
				// UserCitySceneController; elsewhere the call does nothing.
				UserCitySceneController userCitySceneController = GameHelper.GetSceneController() as UserCitySceneController;
				if (userCitySceneController != null) {
					foreach (GameObject item in GridSystemManager.instance.items) {
						UpgradableObjectBehaviour upgradeComponent = item.GetComponent<UpgradableObjectBehaviour>();
						if (upgradeComponent != null) {
							upgradeComponent.RefreshUpgradeWidget();
						}
					}
				}
			}
		}

		public void StartRefreshUpgradeWidgetsCoroutine()
		{
			UserCitySceneController userCitySceneController = GameHelper.GetSceneController() as UserCitySceneController;
			// Skipped when the current scene controller is not a UserCitySceneController.
			if (userCitySceneController) {
				userCitySceneController.StartRefreshUpgradeWidgetsCoroutine();
			}
		}

		public void UpgradeBuilding(UpgradableObjectBehaviour upgradeComponent, BaseDialog upgradeDialog)
		{
			if (upgradeComponent != null) {
				m_selectedUpgrade = upgradeComponent;
				// The tracked upgrade must be paid off before the selected one starts; the
				// selection waits in m_selectedUpgrade until that payment's callback runs
				// UpgradeSelectedBuilding.
				if (upgradeInProgress != null) {
					CompleteUpgradeInProgress(upgradeComponent);
				}
				else {
					UpgradeSelectedBuilding();
				}
			}
			else {
				Debug.LogWarning("upgradeComponent is null");
			}
		}

		public int CalculateUpgradesAvailable()
		{
			int result = 0;
			
			if (GridSystemManager.instance && GridSystemManager.instance.items != null) {
				UserCitySceneController userCitySceneController = GameHelper.GetSceneController() as UserCitySceneController;
				if (userCitySceneController != null) {
					foreach (GameObject item in GridSystemManager.instance.items) {
						UpgradableObjectBehaviour upgradeComponent = item.GetComponent<UpgradableObjectBehaviour>();
						// Counts only items whose CanUpgrade is true, and returns 0 outside the
						// user city scene or without grid items.
						if (upgradeComponent != null && upgradeComponent.CanUpgrade()) {
							result++;
						}
					}
				}
			}
			
			return result;
		}

		// --- public ---


		// +++ private +++

		UpgradableObjectBehaviour m_selectedUpgrade;

		/// <summary>
		/// m_selectedUpgrade holds the chosen building across the pay-to-complete and purchase
		/// steps and is cleared once its upgrade starts.
		/// </summary>
		private void CompleteUpgradeInProgress(UpgradableObjectBehaviour upgradeComponent)
		{
			if (upgradeInProgress != null) {
				upgradeInProgress.PayToCompleteConstruction(true, UpgradeSelectedBuilding, upgradeComponent);
			}
		}

		private void UpgradeSelectedBuilding()
		{
			// With no building selected, nothing is logged, purchased or tracked.
			if (m_selectedUpgrade == null) {
				return;
			}

			// The analytics start event is sent before the purchase, so it is recorded whether or
			// not the purchase callback later runs.
			AnalyticsHelper.TrackEconomyEventStart("Upgrade Building", "Upgrade Dialog", "+1 " + m_selectedUpgrade.FinishedName);
			PurchaseHelper.Purchase(m_selectedUpgrade.ResourceCosts, () => {
				DialogManager.instance.CloseCurrentDialog();
				// The callback reads m_selectedUpgrade when it runs, not when it was created, so
				// the field must still hold the building then; it is cleared only after
				// StartUgrade.
				upgradeInProgress = m_selectedUpgrade;
				m_selectedUpgrade.StartUgrade();
				m_selectedUpgrade = null;
			});
		}

		// --- private ---


	}
}
