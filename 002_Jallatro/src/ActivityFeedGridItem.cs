/*
 * Fills one feed row from an ActivityFeedItemModel. Populate first hides the reward icons, then
 * for battle items reads the Props dictionary. Up to four squad members are each decoded from a
 * JSON string and added as non-interactive hero cells, and a victory flag picks the description,
 * icon path, title and medal change text. Other item types leave the title, description and icon
 * path empty. Any item with a positive Timestamp gets an elapsed-time label measured against
 * server time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Helpers;

public class ActivityFeedGridItem : MonoBehaviour {

	public Image iconImage;

	public Image rewardIconImage;

	public Text titleText;

	public Text descriptionText;

	public Text timestampText;

	public GameObject rewardCollectedIcon;

	public Text medalChangeTextfield;

	public GameObject attackerUnitGrid;

	public GameObject heroGridItemPrefab;

	/// <summary>
	/// Returns the model last passed to Populate; it is null until then.
	/// </summary>
	public ActivityFeedItemModel itemModel
	{
		get { return m_itemModel; }
	}

	private ActivityFeedItemModel m_itemModel;

	public void Populate( ActivityFeedItemModel itemModel ) {
		m_itemModel = itemModel;

		if ( m_itemModel != null ) {
			var title = string.Empty;
			var desc = string.Empty;
			// Fallback name shown when Props has no name key.
			var attackerUsername = "UNKNOWN";
			var iconPath = string.Empty;
			// Hidden first so a reused row does not keep the icons of an earlier item; only the
			// victory branch turns them back on.
			rewardIconImage.gameObject.SetActive( false );
			if ( rewardCollectedIcon ) {
				rewardCollectedIcon.SetActive( false );
			}
			
			switch ( m_itemModel.Type ) {
				case ActivityFeedItemType.Battle: {
						if (m_itemModel.Props.ContainsKey("attackerName")) {
							attackerUsername = (string) m_itemModel.Props["attackerName"];
						}
						
						// Any bad entry, such as a missing key, a non-numeric rank or level, or a
						// non-string element, stops the loop with a warning; cells already added
						// stay in the grid.
						try {
							var squad = m_itemModel.Props.ContainsKey("attackerSquad") ? m_itemModel.Props["attackerSquad"] as List<object> : null;
							if (squad != null) {
								int maxShowSquadSize = 4;
								// For example, a squad of 6 shows its first 4 members and a squad
								// of 2 shows both.
								int count = Mathf.Min(squad.Count, maxShowSquadSize);
								for (int i = 0; i < count; i++) {
									// Each element is itself a JSON string whose values are
									// strings, hence the casts and Parse calls below.
									var squaddie = JSONUtil.DeserializeDictionary((string) squad[i]) as Dictionary<string, object>;							
									string name = (string) squaddie["name"];
									int rank = int.Parse((string) squaddie["rank"]);
									int level = int.Parse((string) squaddie["level"]);
									bool isDead = false;
									if (squaddie.ContainsKey("dead"))
									{
										isDead = bool.Parse((string) squaddie["dead"]);
									}
									var unitModel = new UnitItemModel();
									unitModel.name = name;
									unitModel.rank = rank;
									unitModel.level = level;
									var itemGO = UIUtil.AddChild(attackerUnitGrid, heroGridItemPrefab, false);
									var itemBehaviour = GameObjectUtil.GetComponent<ExperientialItemGridItem>(itemGO, false);
									if (itemBehaviour != null) {
										// Living units lose the button transition, while defeated
										// ones keep it and get a red message after Populate.
										if (!isDead) {
											var actionBehaviour = itemGO.GetComponentInChildren<Button>();
											actionBehaviour.transition = Selectable.Transition.None;
										}
										itemBehaviour.Populate(unitModel);
										if (isDead) {
											itemBehaviour.ShowMessage(LocalizationHelper.Instance.GetText("BattleLog_HeroDefeated", null), Color.red);
										}
										// Set after Populate so the cell cannot be added, removed
										// or clicked.
										itemBehaviour.isAddable = false;
										itemBehaviour.isRemoveable = false;
										itemBehaviour.interactable = false;
										itemBehaviour.clickAction = ExperientialItemGridItem.Action.None;
									}
								}
							}
						}
						catch (Exception e) {
							Debug.LogWarning("Garbage squaddie data, ignoring " + e);
						}

						var textReplacements = new Dictionary<string, string>();
						textReplacements["attackerName"] = attackerUsername;
						// A missing victory key is treated as a defeat.
						if ( m_itemModel.Props.ContainsKey( "victory" ) && (bool) m_itemModel.Props["victory"] ) {
							desc = LocalizationHelper.Instance.GetText( "BattleLog_SuccessfulDefense", textReplacements);
                            iconPath = "gui/icons/attributes/DefenseIcon";
							title = "Victory";
							rewardIconImage.gameObject.SetActive(true);
							if(medalChangeTextfield ) {
								medalChangeTextfield.text = "+1";
							}
							// The collected mark shows only for wins whose reward has already been
							// claimed.
							if ( !itemModel.HasCollectibleReward() && rewardCollectedIcon != null ) {
								rewardCollectedIcon.SetActive(true);
							}
						}
						else {
							desc = LocalizationHelper.Instance.GetText( "BattleLog_FailedDefense", textReplacements);
							iconPath = "gui/icons/attributes/AttackIcon";
							title = "Defeat";

							if( medalChangeTextfield ) {
								int currentTier = 25;
								if ( m_itemModel.Props.ContainsKey( "defenderTier" ) ) {
									// Parsed from ToString, so the prop can be stored either as a
									// number or as a string.
									currentTier = int.Parse( m_itemModel.Props[ "defenderTier" ].ToString() );
								}
								// A protected tier shows no medal loss.
								if ( PVPHelper.instance.IsProtectedTier( currentTier ) ) {
									medalChangeTextfield.text = "+0";
								}
								else {
									medalChangeTextfield.text = "-1";
								}
							}
						}
					}
					break;
			}

			titleText.text = title;
			descriptionText.text = desc;
			iconImage.sprite = SpriteHelper.instance.LoadSprite( iconPath, false );

			// A zero or negative Timestamp leaves the timestamp label unchanged.
			if ( m_itemModel.Timestamp > 0 ) {
				// For example, a serverTime of 1000 and a Timestamp of 400 give 600, which
				// FormatTimeRemaining formats and " ago" follows.
				int timeSinceMessageReceived = TimeHelper.instance.serverTime - m_itemModel.Timestamp;
				timestampText.text =  TimeUtil.FormatTimeRemaining( timeSinceMessageReceived, 1, true, false ) + " ago";
			}
		}
	}
}
