/*
 * Icon-and-label cell whose isMaxed flag shows or hides the max label. It reads as false when no
 * label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceSummaryGridItem : IconAndLabelBehaviour
{
    public Text maxText;

    public bool isMaxed
    {
        get
        {
            return maxText ? maxText.gameObject.activeSelf : false;
        }
        set
        {
            if (maxText)
            {
                maxText.gameObject.SetActive(value);
            }
        }
    }
}
