/*
 * Per-button-name queries for a HUD context menu (enabled state, icon, text, red dot) plus click
 * handling.
 */
using UnityEngine;

public interface IHUDContextMenuButtonHelper
{
	bool IsContextMenuButtonEnabled(string buttonName);

	string GetContextMenuButtonIconName(string buttonName);

	string GetContextMenuButtonText(string buttonName);

	void OnContextMenuButtonClick(string buttonName);

	bool ShouldShowRedDot(string buttonName);
}
