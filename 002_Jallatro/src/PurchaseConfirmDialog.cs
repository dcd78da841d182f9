using Jallatro;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Class <c>PurchaseConfirmDialog</c> is a <c>BaseDialog</c> that confirms purchases.
/// </summary>
public class PurchaseConfirmDialog : BaseDialog
{
	/// <summary> The purchase cost label </summary>
	public Text purchaseCostLabel;
	/// <summary> The purchase message </summary>
	public Text purchaseMessage;


	/// <summary> Default call back function; executes when dialog's Accept button is triggered. </summary>
	[HideInInspector]
	public UnityAction onAccept;
	/// <summary> Default call back function; executes when dialog's Cancel button is triggered . </summary>
	[HideInInspector]
	public UnityAction onCancel;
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
	/// Gets the default text for the title.
	/// </summary>
	/// <returns>The default text for the title.</returns>
	public override string GetDefaultTitleText()
	{
		return string.Empty;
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
}
