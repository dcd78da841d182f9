using UnityEngine;

namespace NativeDialogModes
{
	/// <summary>
	/// Defines the method to show the share dialog on the Android device.
	/// </summary>
	public enum eModes
	{
		/// <summary>
		/// A regular webview sharing tool
		/// </summary>
		WEBVIEW_DIALOG_MODE		= 0,

		/// <summary>
		/// A fast app switching tool
		/// </summary>
		FAST_APP_SWITCH_SHARE_DIALOG	= 1
	}
}
