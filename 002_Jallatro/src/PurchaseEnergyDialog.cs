using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Utils;

/// <summary>
/// Class <c>PurchaseEnergyDialog</c> is a <c>BaseDialog</c> that confirms purchasing energy.
/// </summary>
public class PurchaseEnergyDialog : BaseDialog
{
	/// <summary> The purchase cost label </summary>
	public Text purchaseCostLabel;

	/// <summary> The purchase message </summary>
	public Text purchaseMessage;

	/// <summary> The alternative option </summary>
	public GameObject alternativeActionContainer;

	/// <summary> The alternative option </summary>
	public Text alternativeActionButtonLabel;

	/// <summary> Default call back function; executes when dialog's Accept button is triggered. </summary>
	[HideInInspector]
	public UnityEngine.Events.UnityAction onAccept;

	/// <summary> Default call back function; executes when dialog's Cancel button is triggered . </summary>
	[HideInInspector]
	public UnityEngine.Events.UnityAction onCancel;

	/// <summary> Alternative call back function; executes when dialog's Alternate Action button is triggered . </summary>
	[HideInInspector]
	public UnityEngine.Events.UnityAction onAlternativeAction = null;

	/// <summary> The purchase cost </summary>
	[HideInInspector]
	public int purchaseCost = 123;

	/// <summary> The purchase message </summary>
	[HideInInspector]
	public string purchaseMessageString = "Not Enough Resources";

	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();	

		this.purchaseCostLabel.text = StringUtil.AddCommasAtThousands (this.purchaseCost);
		this.purchaseMessage.text = this.purchaseMessageString;
	}

	/// <summary>
	/// Destroy the alternative action container GameObject.
	/// </summary>
	public void DisableAlternativeAction()
	{
		Destroy(this.alternativeActionContainer);
	}

	/// <summary>
	/// Closes the confirm dialog; sends a callback response to initial caller
	/// </summary>
	public override void OnAcceptButtonClick()
	{
		OnBackButtonClick ();

		if (onAccept != null)
		{
			onAccept.Invoke ();
		}
	}	

	/// <summary>
	/// Closes the confirm dialog; 
	/// sends a callback response to initial caller
	/// </summary>
	public override void OnCloseButtonClick()
	{
		OnBackButtonClick ();

		if (onCancel != null)
		{
			onCancel.Invoke ();
		}
	}

	/// <summary>
	/// Sends the alternative action callback response to initial caller
	/// </summary>
	public void OnClickAlternative()
	{
		if (onAlternativeAction != null)
		{
			onAlternativeAction.Invoke ();
		}
	}
}
