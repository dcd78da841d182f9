/*
 * Shows why a player is banned, using a Parse ban record. A "permanent" key takes precedence and
 * shows the permanent-ban text. Otherwise an "endTime" key shows the temporary-ban text with the
 * remaining time filled in. A null record, or one with neither key, leaves the message empty.
 */
using UnityEngine;
using UnityEngine.UI;

using Parse;

using Jallatro.Helpers;
using Jallatro.Utils;

public class BanDialog : BaseDialog {
	// ****************************************
	// Public Variables
	// ****************************************
	public Text messageText;

	// ****************************************
	// Private Variables
	// ****************************************
	private ParseObject m_banData;

	// ****************************************
	// Public Methods
	// ****************************************
	public void Populate(ParseObject banData) {
		m_banData = banData;

		string message = string.Empty;
		if (m_banData != null) {
			// Only the presence of the key is checked, not its stored value.
			if (m_banData.ContainsKey("permanent")) {
				message = LocalizationHelper.Instance.GetText("Message_PermanentBan");
			} else if (m_banData.ContainsKey("endTime")) {
				int endTime = m_banData.Get<int>("endTime");
				// endTime is read as an int and turned into time remaining before formatting,
				// which fills the "time" parameter of the localized text.
				string timeRemaining = TimeUtil.FormatTimeRemaining(TimeHelper.instance.GetTimeRemainingUntilEvent(endTime), 2, true);

				var parameters = new System.Collections.Generic.Dictionary<string, string> {
					{ "time", timeRemaining }
				};

				message = LocalizationHelper.Instance.GetText("Message_TemporaryBan", parameters);
			}
		}

		if (messageText) {
			messageText.text = message;
		}
	}
}
