/*
 * A tile that pairs an icon image with a text label. Its properties fall back to null, empty text
 * or white when the image or label is not assigned. On Start it points its tooltip at a key built
 * from the sanitized name of the icon's sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;

public class IconAndLabelBehaviour : MonoBehaviour 
{
    public Image icon;
    public Text label;
    public ToolTipTrigger toolTip;

    public string info;

	// Use this for initialization
	private void Start () 
    {
        if (toolTip != null && icon != null && icon.sprite != null)
        {
            // Runs once at Start, so the tooltip key follows the sprite assigned at that moment.
            // Later iconSprite changes do not update it.
            toolTip.Populate("ToolTip_" + SpriteHelper.SanitizedSpriteName(icon.sprite.name));
        }
	}

    /** Accessor methods **/
    public Sprite iconSprite
    {
        get
        {
            return (icon) ? icon.sprite : null;
        }

        set
        {
            if (icon)
                icon.sprite = value;
        }
    }

    public string labelText
    {
        get
        {
            return (label) ? label.text : string.Empty;
        }

        set
        {
            if (label)
                label.text = value;
        }
    }

    public Color labelColor
    {
        get
        {
            return (label) ? label.color : Color.white;
        }

        set
        {
            if (label)
                label.color = value;
        }
    }
}
