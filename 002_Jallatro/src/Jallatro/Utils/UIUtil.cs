using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Jallatro.Helpers;

namespace Jallatro.Utils
{
	/// <summary>
	/// Contains generic utility methods for standard UI tasks and access to commonly-used UI properties or components.   
	/// </summary>
	public class UIUtil
	{	
		/// <summary>
		/// Returns the RectTransform representing the UI root.
		/// </summary>
		public static RectTransform GetUIRoot()
		{							
			RectTransform root = null;
			
			if(UIManager.instance)
			{
				root = UIManager.instance.rootTransform;
			}			
			
			return root;
		}

		/// <summary>
		/// Returns the GameObject of the UI root's canvas, or null when there is no UI root.
		/// </summary>
		public static GameObject GetUICanvas()
		{
			RectTransform root = GetUIRoot();

			return (root != null) ? root.gameObject : null;
		}

		/// <summary>
		/// Return true if the UI has focus on any UI element or dialog.
		/// </summary>
		public static bool DoesUIHaveFocus()
		{
			bool doesUIHaveFocus = false;
			
			if(EventSystem.current)
			{
				// Check for an active open dialog.
				if(DialogManager.instance && DialogManager.instance.currentDialog)
				{
					doesUIHaveFocus = true;
				}
				
				// Check for the currently selected GameObject in the main UI root.
				else
				{
					GameObject go = EventSystem.current.currentSelectedGameObject;
					
					if(go)
					{
						GameObject parent = go.transform.parent ? go.transform.parent.gameObject : null;
						
						// Ignore the combat health bars.  They shouldn't count as having focus.
						if(!parent || !parent.GetComponent<AttachableHealthBar>()) doesUIHaveFocus = true;
					}
				}
			}
			
			return doesUIHaveFocus;
		}
		
		/// <summary>
		/// Adds a child object to a parent by setting the parent property of the RectTransform.
		/// </summary>
		/// <returns>
		/// The child object as a GameObject. May return null if it fails.
		/// </returns>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='child'>
		/// Child.
		/// </param>
		/// <param name='worldPositionStays'>
		/// World position stays.
		/// </param>
		public static GameObject AttachChild(GameObject parent, GameObject child, bool worldPositionStays = false)
		{
			GameObject go = null;
			
			RectTransform parentRectTransform = GameObjectUtil.GetComponent<RectTransform>(parent, false);
			
			if(parentRectTransform != null)
			{				
				RectTransform childRectTransform = GameObjectUtil.GetComponent<RectTransform>(child, false);
								
				if(childRectTransform != null)
				{
					childRectTransform.SetParent(parentRectTransform, worldPositionStays);
					LayerUtil.SetLayer(child, parent.layer, true);	
					
					// Add UI audio feedback to child buttons in the new hierarchy.
					if(UIManager.instance)
					{
						AddClickListenerToChildButtons(child, UIManager.instance.OnButtonClickPlayClip);
					}
					
					go = child;
				}
				else
				{
					Debug.LogWarning("Child does not have a RectTransform component.");
				}
			}
			else
			{
				Debug.LogWarning("Parent does not have a RectTransform component.");
			}
			
			return go;
		}		
		
		/// <summary>
		/// Attempt to instantiate a new object and add it as a child to the specified parent.
		/// </summary>
		/// <returns>
		/// The new object as a GameObject.
		/// </returns>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='childPrefab'>
		/// Reference to the prefab to instantiate.
		/// </param>
		public static GameObject AddChild(GameObject parent, GameObject childPrefab, bool worldPositionStays = false)
		{
			GameObject go = null;
			
			if(childPrefab)
			{
				GameObject instance = GameObject.Instantiate(childPrefab, Vector3.zero, Quaternion.identity) as GameObject;				
				go = AttachChild(parent, instance, worldPositionStays);
			}
			else
			{
				Debug.LogWarning("Prefab reference is null.");
			}
			
			return go;
		}
		
		/// <summary>
		/// Loads a sprite from the project assets folder.
		/// </summary>
		/// <returns>
		/// The loaded sprite as a Sprite, or null if it failed.
		/// </returns>
		/// <param name='spritePath'>
		/// Sprite path.
		/// </param>
		public static Sprite LoadSprite(string spritePath)
		{
			Sprite sprite = UltraAssetManager.Load(spritePath, typeof(Sprite)) as Sprite;
			
			if(sprite == null)
			{
				Debug.LogWarning( "Could not load sprite \"" + spritePath + "\"." );	
			}
			
			return sprite;			
		}
		
		/// <summary>
		/// Retrieves the size delta from a RectTransform component.
		/// </summary>
		/// <returns>
		/// A Vector2 containing the size delta for the object.
		/// </returns>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>
		public static Vector2 GetSizeDelta(GameObject go, bool suppressDebugLog = false)
		{
			Vector2 v = Vector2.zero;
			
			RectTransform rt = GameObjectUtil.GetComponent<RectTransform>(go, suppressDebugLog);
			
			if(rt != null)
			{
				v = rt.sizeDelta;
			}
			
			return v;
		}
		
		/// <summary>
		/// Sets the size delta for the RectTransform component.
		/// </summary>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='sizeDelta'>
		/// Vector2 containing the new size delta.
		/// </param>
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>
		public static void SetSizeDelta(GameObject go, Vector2 sizeDelta, bool suppressDebugLog = false)
		{
			RectTransform rt = GameObjectUtil.GetComponent<RectTransform>(go, suppressDebugLog);
			
			if(rt != null)
			{
				rt.sizeDelta = sizeDelta;	
			}
		}
		
		/// <summary>
		/// Retrieves the string from a Text component.
		/// </summary>
		/// <returns>
		/// The text.
		/// </returns>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>		
		public static string GetText(GameObject go, bool suppressDebugLog = false)
		{
			string s = string.Empty;
			
			Text textField = GameObjectUtil.GetComponent<Text>(go, suppressDebugLog);
			
			if(textField != null)
			{
				s = textField.text;
			}
			
			return s;
		}

		/// <summary>
		/// Set the text displayed in a Text field.
		/// </summary>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='text'>
		/// The text to display
		/// </param>
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>		
		public static Text SetText(GameObject go, string text, bool suppressDebugLog = false)
		{
			Text textField = GameObjectUtil.GetComponent<Text>(go, suppressDebugLog);
			
			if(textField != null)
			{				
				textField.text = text;					
			}
			
			return textField;
		}
		
		/// <summary>
		/// Gets the sprite of an Image component.
		/// </summary>
		/// <returns>
		/// The sprite, or null if it failed.
		/// </returns>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>
		public static Sprite GetSprite(GameObject go, bool suppressDebugLog = false)
		{
			Sprite sprite = null;
			
			Image image = GameObjectUtil.GetComponent<Image>(go, suppressDebugLog);
			
			if(image != null)
			{
				sprite = image.sprite;
			}
			
			return sprite;
		}
		
		/// <summary>
		/// Sets the sprite for an Image component.
		/// </summary>
		/// <returns>
		/// The image, or null if it failed.
		/// </returns>
		/// <param name='go'>
		/// Reference to the GameObject.
		/// </param>
		/// <param name='sprite'>
		/// Sprite.
		/// </param>		
		/// <param name='suppressDebugLog'>
		/// Supress normal debug log messages, but still show warning messages.
		/// </param>
		public static Image SetSprite(GameObject go, Sprite sprite, bool suppressDebugLog = false)
		{
			Image image = null;
			
			image = GameObjectUtil.GetComponent<Image>(go, suppressDebugLog);
			
			if(image != null)
			{
				image.sprite = sprite;								
			}
			
			return image;
		}

		/// <summary>
		/// Instantiates text fly up label and sends it flying, used for showing resource gains
		/// </summary>
		/// <returns>The text fly up.</returns>
		/// <param name="text">Text.</param>
		public static Text CreateTextFlyUp(GameObject targetPosition, string text, Color color, bool flyDown = false)
		{
			GameObject flyingTextGO = UltraAssetManager.Instantiate("gui/TextFlyUp");
			flyingTextGO.transform.SetParent(GetUIRoot().transform);

			// Move the flying text go to the target position.
			flyingTextGO.transform.position = targetPosition.transform.position;

			// Ensure that the flying text GO has normal scale
			flyingTextGO.transform.localScale = Vector3.one;

			// Ensure that the flying text GO appears in the front.
			flyingTextGO.transform.SetAsLastSibling();

			// Set the text contents.
			Text textComponent = flyingTextGO.GetComponent<Text>();
			textComponent.text = text;
			textComponent.color = color;

			float yBegin;
			float yEnd;
			float flyDistance = 80;

			RectTransform rectTransform = flyingTextGO.GetComponent<RectTransform>();

			if(flyDown)
			{
				yBegin = rectTransform.anchoredPosition.y;
				yEnd = yBegin - flyDistance;
			}

			else
			{
				yBegin = rectTransform.anchoredPosition.y;
				yEnd = yBegin + flyDistance;
			}

			float flightTime = 0.25f;

			// Leantween the fly up text upwards 
			// and remove after montion.
			LeanTween.moveLocalY(flyingTextGO, yEnd, flightTime).setDestroyOnComplete(true);

			return textComponent;
		}
		
		/// <summary>
		/// Sizes the supplied grid to fit the cell count and spacing.  Intended to be used as a helper function for sizing elements like inventory grids.
		/// </summary>
		/// <param name='grid'>
		/// Grid.
		/// </param>
		/// <param name='numItems'>
		/// Num items.
		/// </param>
		public static void FitGridToContents(GridLayoutGroup grid, int numItems)
		{
			if(grid)
			{
				if(grid.constraint != GridLayoutGroup.Constraint.Flexible)
				{
					float w = 0;
					float h = 0;
					
					if(numItems > 0)
					{							
						int numColumns = 0; 
						int numRows = 0;
						
						switch(grid.constraint)
						{							
							case GridLayoutGroup.Constraint.FixedColumnCount:										
								numColumns = grid.constraintCount;
								
								if(numColumns > 0)
								{
									numRows = Mathf.CeilToInt((float)(numItems) / (float)(numColumns));
								}
								break;
								
							case GridLayoutGroup.Constraint.FixedRowCount:										
								numRows = grid.constraintCount;
								
								if(numRows > 0)
								{
									numColumns = Mathf.CeilToInt((float)(numItems) / (float)(numRows));
								}
								break;
						}
						
						w = numColumns * grid.cellSize.x + (numColumns - 1) * grid.spacing.x + grid.padding.left + grid.padding.right;
						h = numRows * grid.cellSize.y + (numRows - 1) * grid.spacing.y + grid.padding.top + grid.padding.bottom;
					}				
					
					SetSizeDelta(grid.gameObject, new Vector2(w, h));
				}
				
				else
				{
					Debug.LogWarning("Grid constraint must be set to Fixed Column Count or Fixed Row Count.");
				}
			}
			
			else
			{
				Debug.LogWarning("Grid was null");	
			}
		}
		
		/// <summary>
		/// Fit an item to it's parent width and height.  Use with caution on objects with complicated scaling hierarchies.
		/// </summary>
		/// <param name='item'>
		/// Item.
		/// </param>
		public static void FitToParent(GameObject item)
		{
			// Locate the parent
			Transform grandparent = item.transform.parent;
			if(grandparent == null) return;
			
			// Get the parent RectTransform
			RectTransform grandparentRect = GameObjectUtil.GetComponent<RectTransform>(grandparent.gameObject, true);
			if(grandparentRect == null) return;
			
			// Get the item RectTransform
			RectTransform itemRect = GameObjectUtil.GetComponent<RectTransform>(item.gameObject, true);
			if(itemRect == null) return;

			// Fit the item to the parent.
			itemRect.sizeDelta = grandparentRect.sizeDelta;
		}

		#region Notification Dots

		/// <summary>
		/// Gets the name of the dot prefab.
		/// </summary>
		/// <returns>The dot prefab name.</returns>
		/// <param name="color">Color.</param>
		private static string GetDotPrefabName(Color color)
		{
			string prefabName = "RedDot";

			if (color == Color.red)
			{
				prefabName = "RedDot";
			}

			else if (color == Color.yellow)
			{
				prefabName = "YellowDot";
			}

			else if (color == Color.green)
			{
				prefabName = "GreenDot";
			}

			else
			{
				Debug.Log("Unknown color for NotificationDot. Need Green, Yellow or Red. Got " + color);
			}

			return prefabName;
		}

		/// <summary>
		/// Find a dot of the given color in the parent.
		/// </summary>
		/// <returns>The dot.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="color">Color.</param>
		public static GameObject FindDot(GameObject parent, Color color)
		{
			GameObject dot = null;

			if(parent)
			{
				string prefabName = GetDotPrefabName(color);
				dot = GameObjectUtil.FindChild(parent, prefabName, true);
			}

			else
			{							
				Debug.LogWarning("parent is null");
			}

			return dot;
		}

		/// <summary>
		/// Check if the parent has an active notification dot of the
		/// given color.
		/// </summary>
		/// <returns>True if has visible dot.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="color">Color.</param>
		public static bool HasVisibleNotificationDot(GameObject parent, Color color)
		{
			bool hasVisibleDot = false;

			// Search for the existing dot
			GameObject dot = FindDot(parent, color);

			// Check if the dot exists and is active.
			if (dot && dot.activeInHierarchy)
			{
				hasVisibleDot = true;
			}

			return hasVisibleDot;
		}

		/// <summary>
		/// Sets a visibility of a color specific NotificationDot as a child of the specified GameObject.
		/// </summary>
		/// <returns>
		/// The added/removed notification. Null if no elements.
		/// </returns>
		/// <param name='parent'>
		/// Game object to display over.
		/// </param>
		/// <param name='visible'>
		/// Whether dot should be shown or hidden.
		/// </param>
		/// <param name='color'>
		/// In what color to show the dot.
		/// </param>
		/// <param name='correctZPosition'>
		/// Whether or not to reset the notification dot anchor position to remove any z position offset.
		/// This may be needed if the notification dot has been added to a container object that is different from
		/// its parent.
		/// </param>
		public static GameObject SetNotificationDotVisibility(GameObject parent, bool visible, Color color, bool correctZPosition = true)		
		{
			GameObject notification = null;

			if(parent)
			{
				// Search for the existing dot
				notification = FindDot(parent, color);

				if(visible)
				{
					if(notification == null)
					{
						string prefabName = GetDotPrefabName(color);

						notification = UltraAssetManager.Instantiate("gui/" + prefabName);

						if(notification != null)
						{
							// Add the shimmer effect to the dot.
							GameObjectUtil.GetOrCreateComponent<ButtonShimmer>(notification);

							// We must attach this way or else SetSiblingIndex will not be applied correctly.
							// https://forum.unity3d.com/threads/solved-setsiblingindex-lost-on-setparent.329907/#post-2195465
							UIUtil.AttachChild(parent, notification);								

							notification.name = prefabName;

							// Ensure that position is not disturbed.
							RectTransform rt = notification.GetComponent<RectTransform>();
							rt.anchoredPosition = Vector2.zero;

							// Force last so that it will be on top of other child elements.
							notification.transform.SetSiblingIndex(parent.transform.childCount);
						}

						if(correctZPosition && notification != null)
						{				
							RectTransform rt = notification.GetComponent<RectTransform>();

							if(rt==null)
							{
								return null;
							}

							Vector3 v = rt.anchoredPosition3D;							
							v.z = 0;
							
							rt.anchoredPosition3D = v;													
						}
					}
				}

				else
				{
					if(notification != null)
					{
						notification.SetActive(false);
						GameObject.Destroy(notification);					
					}
				}

				RefreshDotPositions(parent);					
			}
			
			else
			{						
				Debug.LogWarning("parent is null");
			}

			return notification;		
		}

		/// <summary>
		/// Sets a visibility of the red NotificationDot as a child of the specified GameObject.
		/// </summary>
		/// <returns>
		/// The added/removed notification. Null if no elements.
		/// </returns>
		/// <param name='parent'>
		/// Game object to display over.
		/// </param>
		/// <param name='visible'>
		/// Whether dot should be shown or hidden.
		/// </param>
		public static GameObject SetNotificationDotVisibility (GameObject parent, bool visible)
		{
			return SetNotificationDotVisibility (parent, visible, Color.red);
		}

		/// <summary>
		/// Refresh all active notification dots to appear in right to left, red, yellow, then green configuration.
		/// </summary>
		/// <param name="parent">Parent.</param>
		private static void RefreshDotPositions (GameObject parent)
		{
			float xSpacing = 60f;
			float xPosition = 0;

			// See if the parent contains a red dot.
			GameObject dot = FindDot(parent, Color.red);

			// Set the position of the red dot.
			if (dot != null && dot.activeInHierarchy) 
			{				
				RectTransform rectTransform = dot.GetComponent<RectTransform>();

				if (rectTransform != null)										
				{
					rectTransform.anchoredPosition = new Vector2(xPosition, rectTransform.anchoredPosition.y);
					xPosition -= xSpacing;
				}
			}

			// See if the parent contains a yellow dot.
			dot = FindDot(parent, Color.yellow);

			// Set the position of the yellow dot.
			if (dot != null && dot.activeInHierarchy) 
			{				
				RectTransform rectTransform = dot.GetComponent<RectTransform>();

				if (rectTransform != null)										
				{
					rectTransform.anchoredPosition = new Vector2(xPosition, rectTransform.anchoredPosition.y);
					xPosition -= xSpacing;
				}
			}

			// See if the parent contains a green dot.
			dot = FindDot(parent, Color.green);

			// Set the position of the green dot.
			if (dot != null && dot.activeInHierarchy) 
			{				
				RectTransform rectTransform = dot.GetComponent<RectTransform>();

				if (rectTransform != null)										
				{
					rectTransform.anchoredPosition = new Vector2(xPosition, rectTransform.anchoredPosition.y);
					xPosition -= xSpacing;
				}
			}
		}

		#endregion

		#region Touch Responsiveness
		
		/// <summary>
		/// Adds a click listener to a button, removing any identical listener first so it is not registered twice.
		/// </summary>
		/// <param name='button'>
		/// Button.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public static void AddClickListenerToButton(Button button, UnityAction callback)
		{
			if(button)
			{
				// HACK: Prevent duplication of callbacks that may occur during certain situation.
				button.onClick.RemoveListener (callback);
				
				// Assign the click listener.
				button.onClick.AddListener(callback);

			}
		}
		
		/// <summary>
		/// Search for all buttons that are attached to child objects and apply the provided click handler.
		/// </summary>
		/// <param name='go'>
		/// Go.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public static void AddClickListenerToChildButtons(GameObject go, UnityAction callback)
		{		
			if(go != null)
			{		
				Button[] buttons = go.GetComponentsInChildren<Button>(true);
				
				foreach(Button button in buttons)
				{			
					AddClickListenerToButton(button, callback);			
				}			
			}		
		}
				
		#endregion

		#region User Input

		/// <summary>
		/// Converts a screen position into the UI root's coordinate system, scaled to the root's size
		/// and with the center of the root as the origin.
		/// </summary>
		/// <returns>
		/// A vector2 containing the x and y values that correspond to the UI root's coordinate system.
		/// </returns>
		/// <param name='location'>
		/// Screen position.
		/// </param>
		public static Vector2 ScreenToRectLocation(Vector2 location)
		{
			RectTransform root = GetUIRoot();

			// Normalize the position.
			float x = root.rect.width * location.x / Screen.width;
			float y = root.rect.height * location.y / Screen.height;

			// Set the center point as the origin rather than the bottom left of the rect.
			Vector2 origin = new Vector2(-root.rect.width/2, -root.rect.height/2);	// Default UI positioning.

			// Set the position.
			Vector2 v = new Vector2(x, y) + origin;

			return v;
		}
		
		#endregion

		#region UI Text

		/// <summary>
		/// Gets the localized contents of the continue text.
		/// The text depends on user input settings such as Mobile vs. Keyboard and Mouse.
		/// </summary>
		/// <returns>The continue text.</returns>
		public static string GetContinueText()
		{
			string path = String.Empty;

			if (GameUtil.IsUsingMobileControls ()) 
			{
				path = "MissionCompleteDialog_Button_TapToContinue";
			} 
			else
			{
				path = "MissionCompleteDialog_Button_TapToContinue_web";
			}
			
			return LocalizationHelper.Instance.GetText (path);
    	}

		#endregion
    }
}
