using UnityEngine;
using UnityEngine.UI;

public class LevelEditorMenuBehaviour : MonoBehaviour
{
	private const float STATUS_MSG_DURATION = 2.0f;

    public Text topLeftLabel;
    public Text topCenterLabel;
    public Text topRightLabel;
    public Text levelNameLabel;
    public Text statusMsgLabel;

	// Cache this for resetting back from error colors
	Color m_originalStatusColor;

	// Use this for initialization
	private void Awake ()
    {
		if (statusMsgLabel != null)
		{
			m_originalStatusColor = statusMsgLabel.color;
		}
	}
	
	public void Populate()
    {
		// clear messages before showing them for the first time
		ResetMessage();
    }

	public void ShowMessage(string msg)
	{
		if (statusMsgLabel != null)
		{
			// Wipe out any current messages
			CancelInvoke("ResetMessage");
			ResetMessage();

			statusMsgLabel.text = msg;
			statusMsgLabel.color = m_originalStatusColor;
			
			Invoke("ResetMessage", STATUS_MSG_DURATION);
		}
	}

	public void ShowError(string msg)
	{
		if (statusMsgLabel != null)
		{
			// Wipe out any current messages
			CancelInvoke("ResetMessage");
			ResetMessage();
			
			statusMsgLabel.text = msg;
			statusMsgLabel.color = Color.red;
			
			Invoke("ResetMessage", STATUS_MSG_DURATION);
		}
	}

	/// <summary>
	/// Resets the status message to empty.
	/// </summary>
	private void ResetMessage()
	{
		if (statusMsgLabel != null)
		{
			statusMsgLabel.text = string.Empty;
		}
	}
}
