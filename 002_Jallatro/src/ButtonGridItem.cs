using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// General purpose grid button for building menus.  Can have an icon and a label.
/// </summary>
public class ButtonGridItem<T>:MonoBehaviour
{
    /// <summary>
    /// Delegate for button click callback.
    /// </summary>
    /// <param name="value">Populated value.</param>
	public delegate void OnClickDelegate(T value);

    /// <summary>
    /// Occurs when on click event.
    /// </summary>
	public event OnClickDelegate OnClickEvent;

    public Button button;
	public Image icon;
	public Text label;

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
	protected T value { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ButtonGridItem{T}"/> is interactable.
    /// </summary>
    /// <value><c>true</c> if interactable; otherwise, <c>false</c>.</value>
	public bool interactable
	{
		get
		{
			return button ? button.interactable : false;
		}
		set
		{
			if (button)
			{
				button.interactable = value;
			}
		}
	}

    /// <summary>
    /// Gets or sets the icon.
    /// </summary>
    /// <value>The icon.</value>
	public Sprite iconSprite
	{
		get
		{
			return icon ? icon.sprite : null;
		}
		set
		{
			if (icon)
			{
				if (value == null)
				{
					icon.gameObject.SetActive(false);
				}
				else
				{
					icon.gameObject.SetActive(true);
					icon.sprite = value;
				}
			}
		}
	}

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    /// <value>The label.</value>
	public string labelText
	{
		get
		{
			return label ? label.text : string.Empty;
		}
		set
		{
			if (label)
			{
				label.text = value;
			}
		}
	}

    /// <summary>
    /// Gets or sets the labelColor
    /// </summary>
    /// <value>The color of the label</value>
    public Color labelColor
    {
        get
        {
            return label ? label.color : Color.white;
        }
        set
        {
            if (label)
            {
                label.color = value;
            }
        }
    }

    /// <summary>
    /// Raises the button click event.
    /// </summary>
	public void OnButtonClick()
	{
		if(OnClickEvent != null)
		{
			OnClickEvent(value);
		}
	}

    /// <summary>
    /// Populate the GridItem with a value
    /// </summary>
    /// <param name="value">Value.</param>
    public virtual void Populate(T value)
    {
        this.value = value;
    }
}
