/*
 * Renders one attribute row from the model and flags set by the caller: an optional stripe, the
 * icon, the current value with the upgrade value appended in green, and an overlay icon chosen by
 * matching text in the attribute name. Nothing updates on its own, so Refresh must be called after
 * model and flags are set.
 */
using UnityEngine;
using UnityEngine.UI;


    public class InfoAttributeItem:MonoBehaviour
    {
        //Unity Designer Populated
        public Image icon;
        public Image iconOverlay;
        public Text text;
        public GameObject stripe;

        
        
        //Module Driven
        [HideInInspector]
        public bool showBackgroundStrip = false;
        [HideInInspector]
        public bool isUpgrade = false;
        [HideInInspector]
        public Jallatro.Data.Models.InfoAttributeModel model;   
        
        public void Refresh()
        {
            stripe.gameObject.SetActive(showBackgroundStrip);
            
            // set icon
            icon.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite(model.iconName);
            
            // set value text
            string labelText = string.Empty;
            labelText = model.currentValueText;
            // The upgrade value is appended directly after the current value with no separator,
            // wrapped in rich-text colour tags.
            if (isUpgrade) labelText += "<color=#00ff00ff>" + model.upgradeValueText + "</color>";

            // set prefixed value text onto icon
            if (model.attributeNameText != null && model.attributeNameText.Contains("Max Capacity"))
            {
                iconOverlay.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite("gui/icons/attributes/ResourceStorageIcon");
                iconOverlay.gameObject.SetActive(true);
            }
            else if(model.attributeNameText != null && model.attributeNameText.Contains("Amount Per Hour"))
            {
                iconOverlay.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite("gui/icons/attributes/ResourceRateIcon");
                iconOverlay.gameObject.SetActive(true);
                // Rate attributes get the suffix after any upgrade text, so a value of 50 becomes
                // 50 /hr.
                labelText += " /hr";
            }
            else
            {
                iconOverlay.gameObject.SetActive(false);
            }
            text.text = labelText;
        }
    }
