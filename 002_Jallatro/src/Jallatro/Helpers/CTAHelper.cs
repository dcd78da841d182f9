/*
 * Turns a call-to-action payload into UI navigation; the payload is a dictionary whose type and
 * extra fields are read through CTAUtil. TriggerCTA switches on the type string and hands off to a
 * private handler, which opens its target through DialogManager.StackDialog or a HUDManager method
 * and, where needed, populates it from fixed keys or further payload fields. Several types share
 * one destination: the unit skill-up, level-up and rank-up types open the unit info dialog, and
 * the equipment level-up and rank-up types open the equipment info dialog. A null payload, an
 * unknown type, a missing alert key or an unknown shop tab only logs a warning.
 */
using Jallatro.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
 
namespace Jallatro.Helpers
{
	public class CTAHelper
	{
		private static readonly CTAHelper m_instance = new CTAHelper();
		public static CTAHelper instance
		{
			get
			{
				return m_instance;
			}
		}
		
        /// <summary>
        /// The type string must match a case exactly. Anything else, including a null type from
        /// CTAUtil, falls to the default warning.
        /// </summary>
        public void TriggerCTA(Dictionary<string, object> cta)
        {
            if (cta == null)
            {
                _warn("TriggerCTA: cta is null.");
                return;
            }
            
            string ctaType = CTAUtil.GetCTAType(cta);
            switch (ctaType)
            {
                case "openAlertDialog":
                TriggerOpenAlertDialogCTA(cta);
                break;
                
                case "openCampaignDialog":
                TriggerOpenCampaignDialogCTA();
                break;
                
                case "openCampaignAscensionDialog":
                TriggerOpenCampaignAscensionDialogCTA();
                break;
                
                case "openPVPDialog":
                TriggerOpenPVPDialogCTA();
                break;
                
                case "openShopDialog":
                TriggerShopDialogCTA(cta);
                break;
                
                case "openUnitInfoDialog":
                TriggerUnitInfoDialogCTA();
                break;
                
                case "openUnitSkillUpDialog":
                TriggerUnitSkillUpDialogCTA();
                break;
                
                case "openUnitLevelUpDialog":
                TriggerUnitLevelUpDialogCTA();
                break;
                
                case "openUnitRankUpDialog":
                TriggerUnitRankUpDialogCTA();
                break;
               
                case "openEquipmentInfoDialog":
                TriggerEquipmentInfoDialogCTA();
                break;
                
                case "openEquipmentLevelUpDialog":
                TriggerEquipmentLevelUpDialogCTA();
                break;
                
                case "openEquipmentRankUpDialog":
                TriggerEquipmentRankUpDialogCTA();
                break;
                
                case "openSocialDialog":
                    TriggerOpenSocialDialogCTA();
                    break;
                
                case "openVIPDialog":
                TriggerOpenVIPDialogCTA();
                break;

                default:
                _warn("TriggerCTA: unsupported CTA type " + ctaType);
                break;
            }
        }

        /// <summary>
        /// Shows an alert for the localization key in the payload; an empty or missing key gives a
        /// warning instead.
        /// </summary>
        private void TriggerOpenAlertDialogCTA(Dictionary<string, object> cta)
        {
            string locKey = CTAUtil.GetCTALocKey(cta);
            if (!string.IsNullOrEmpty(locKey))
            {
                DialogHelper.DisplayAlert(locKey);
            }
            else
            {
                _warn("TriggerOpenAlertDialogCTA: localization key not found.");
            }
        }
        
        /// <summary>
        /// The stacked dialog is checked before use and filled with the fixed campaign key.
        /// </summary>
        private void TriggerOpenCampaignDialogCTA()
        {
            CampaignDialog campaignDialog = DialogManager.instance.StackDialog<CampaignDialog>(true);
            if (campaignDialog)
            {
                campaignDialog.Populate("campaign_default");
            }
        }

        private void TriggerOpenCampaignAscensionDialogCTA()
        {
            // Opens nothing when ascension is not enabled for that campaign key.
            if (CampaignHelper.instance.IsAscensionEnabled("campaign_default"))
            {
                CampaignAscensionDialog dialog = DialogManager.instance.StackDialog<CampaignAscensionDialog>(true);
                if (dialog)
                {
                    dialog.Populate("campaign_default");
                }
            }
        }

        private void TriggerOpenSocialDialogCTA()
        {
            HUDManager.instance.OpenSocialDialog();
        }
        
        /// <summary>
        /// Opens the battle selection dialog and populates it for PVP.
        /// </summary>
        private void TriggerOpenPVPDialogCTA()
        {
            BattleSelectDialog battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>(true);
            battleSelectDialog.PopulatePVP();
        }
        
        /// <summary>
        /// The stacked dialog is checked, then populated with the fixed key "city".
        /// </summary>
        private void TriggerOpenVIPDialogCTA()
        {
            VIPDialog vipDialog = DialogManager.instance.StackDialog<VIPDialog>(true);
            if (vipDialog)
            {
                vipDialog.Populate("city");
            }
        }

        /// <summary>
        /// The payload's select field chooses the tab. The dialog is stacked before the tab is
        /// checked, so an unknown tab leaves it open without a populate call and logs a warning.
        /// </summary>
        private void TriggerShopDialogCTA(Dictionary<string, object> cta)
        {
            ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>(true);
            string ctaTabType = CTAUtil.GetCTASelect(cta);
            switch (ctaTabType)
            {
                case "Buildings":
                shopDialog.PopulateBuildings();
                break;
                
                case "Units":
                shopDialog.PopulateUnits();
                break;
                
                case "Equipment":
                shopDialog.PopulateEquipment();
                break;
                
                case "Resources":
                shopDialog.PopulateResources();
                break;
                
                default:
                _warn("TriggerShopDialogCTA: unsupported shop tab " + ctaTabType);
                break;
            }
        }

        /// <summary>
        /// Opens the unit info dialog only when the HUD manager instance is present.
        /// </summary>
        private void TriggerUnitInfoDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenUnitInfoDialog();
            }
        }
        /// <summary>
        /// Opens the same unit info dialog as the info type.
        /// </summary>
        private void TriggerUnitSkillUpDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenUnitInfoDialog();
            }
        }
        
        private void TriggerUnitLevelUpDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenUnitInfoDialog();
            }
        }
        
        private void TriggerUnitRankUpDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenUnitInfoDialog();
            }
        }
        
        /// <summary>
        /// Opens the equipment info dialog only when the HUD manager instance is present; the
        /// level-up and rank-up handlers below do the same.
        /// </summary>
        private void TriggerEquipmentInfoDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenEquipmentInfoDialog();
            }
        }
       
        private void TriggerEquipmentLevelUpDialogCTA()
        {
            if (HUDManager.instance)
            {
               HUDManager.instance.OpenEquipmentInfoDialog();
            }
        }
        
        private void TriggerEquipmentRankUpDialogCTA()
        {
            if (HUDManager.instance)
            {
                HUDManager.instance.OpenEquipmentInfoDialog();
            }
        }
        
		private static void _debug(string message)
		{
		}

		/// <summary>
		/// Every warning from this helper goes through here with a CTAHelper prefix.
		/// </summary>
		private static void _warn(string message)
		{
			Debug.LogWarning("CTAHelper WARN: " + message);
		}
        
	}
}
