/*
 * Plain data holder pairing an ExperientialItemModel with a dot flag, an interactable flag,
 * message text and a message colour.
 */
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;

public class ExperientialItemSelectEntry
{
	public ExperientialItemModel model;
	public bool showYellowDot = false;
	public bool isInteractable = true;
	public string messageText = string.Empty;
	public Color messageColor = Color.white;

}
