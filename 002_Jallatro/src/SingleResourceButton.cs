/*
 * A button that shows an optional action label and an optional resource amount with its icon.
 * Populate stores the type, amount and callback and sets up the visuals; OnClick passes the button
 * itself to the stored callback, and does nothing if none was set.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class SingleResourceButton : MonoBehaviour
{
    public delegate void OnClickDelegate(SingleResourceButton button);

    public Text actionText;

    public GameObject resourcePanel;
    public Image resourceIconImage;
    public Text resourceAmountText;

    public string resourceType { get; private set; }
    public int resourceAmount { get; private set; }

    public OnClickDelegate clickCallback { get; private set; }

    public void OnClick()
    {
        if(clickCallback != null)
        {
            clickCallback(this);
        }
    }

    /// <summary>
    /// Each UI reference is optional and is skipped when it is unset.
    /// </summary>
    public void Populate(string actionString, string resourceType, int resourceAmount, OnClickDelegate clickCallback)
    {
        this.resourceType = resourceType;
        this.resourceAmount = resourceAmount;
        this.clickCallback = clickCallback;

        if(actionText)
        {
            // An empty or null action string hides the label.
            if(!string.IsNullOrEmpty(actionString))
            {
                actionText.text = actionString;
                actionText.gameObject.SetActive(true);
            }
            else
            {
                actionText.gameObject.SetActive(false);
            }
        }

        if(resourcePanel)
        {
            // An amount of zero or less hides the whole resource panel.
            if(resourceAmount > 0)
            {
                if(resourceIconImage)
                {
                    resourceIconImage.sprite = SpriteHelper.instance.GetResourceIconSprite(resourceType);
                }

                if(resourceAmountText)
                {
                    // The displayed amount is abbreviated by StringUtil.AbbreviateNumber.
                    resourceAmountText.text = StringUtil.AbbreviateNumber(resourceAmount, 2, true);
                }

                resourcePanel.SetActive(true);
            }
            else
            {
                resourcePanel.SetActive(false);
            }
        }
    }
}
