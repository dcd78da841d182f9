using UnityEngine;
using Jallatro;
using Jallatro.Utils;

public class ToolTipManager : MonoBehaviourSingleton<ToolTipManager>
{
	public ToolTipWindow toolTipPrefab;
	public RectTransform toolTipPanel;
	private ToolTipWindow m_currentToolTip;
	
	public void DisplayToolTip(GameObject targetGameObject, string text)
	{
		toolTipPanel.gameObject.SetActive(true);
		
		// Remove previous displayed tooltip 
		if (m_currentToolTip != null)
		{
			m_currentToolTip.Hide();
		}
		
		// Add tooltip as child
        GameObject toolTipGameObject = UIUtil.AddChild(targetGameObject, toolTipPrefab.gameObject);
        m_currentToolTip = toolTipGameObject.GetComponent<ToolTipWindow>();
        if (m_currentToolTip != null)
        {
			// Set the text
			m_currentToolTip.toolTipText.text = text;
			m_currentToolTip.canvasGroup.alpha = 0f;
			
			// Set the position within the tooltip layout
			RectTransform transform = m_currentToolTip.transform as RectTransform;
			transform.localPosition = Vector3.zero;
			transform.SetParent(toolTipPanel);
			
			// Shift the tooltip the full height of the window
			Vector3 pos = transform.localPosition;
			pos.y += transform.rect.height;
			transform.localPosition = pos;
        	
        	if (transform.localPosition.x - transform.rect.width / 2 < 0)
        	{
	        	pos.x = transform.rect.width / 2;
	        	transform.localPosition = pos;
			}
        	
        	if (transform.localPosition.x + transform.rect.width / 2 > toolTipPanel.rect.width)
        	{
	        	pos.x = toolTipPanel.rect.width - transform.rect.width / 2;
	        	transform.localPosition = pos;
			}
			
			// Fade in the tooltip
			m_currentToolTip.Display();
        } 
	}
}
