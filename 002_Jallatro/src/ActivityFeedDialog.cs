/*
 * Shows the battle entries from ActivityFeedManager and lets the player claim every pending battle
 * reward at once. Render rebuilds the list on Start and again whenever OnUnstack runs. It also
 * counts the collectible battle rewards to set the collect button's label and state. A claim marks
 * items collected locally, stacks a reveal dialog and queues a ClaimActivityFeedRewards
 * transaction. The result callback converts and applies the returned loot, then hands it to the
 * reveal dialog kept in m_revealFlowDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Utils;
using Jallatro.Helpers;

/// <summary>
/// Dialog for rewards that are received from ActivityFeed battle wins
/// </summary>
public class ActivityFeedDialog : BaseDialog {

	public VerticalLayoutGroup itemsLayout;

	public GameObject gridItemPrefab;

	public Text messageText;

	public GameObject collectRewardsContainer;

	public Text rewardCountText;

	/// <summary>
	/// Set when a claim starts and cleared once the result arrives; ClaimRewardsResult only
	/// populates it while it is still non-null.
	/// </summary>
	private RevealFlowStartDialog m_revealFlowDialog;

	protected override void Start() {
		base.Start();

		Refresh();
	}

	public void OnCollectRewardsClick() {
		// Marks every item collected on the client before the transaction is sent, and the
		// notification dots are refreshed right after so they reflect it.
		foreach ( var item in ActivityFeedManager.instance.items ) {
			item.MarkRewardCollected();
		}

		if ( HUDManager.instance != null ) {
			HUDManager.instance.RefreshNotificationDots();
		}

		// Stacked before the transaction is queued so the reveal dialog is already showing; the
		// stored reference lets the result callback fill it later.
		m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>( true );

		// The claim sends no fields; the empty dictionary is the request body.
		var fields = new Dictionary<string, object>();
		var trans = new Transaction( "ClaimActivityFeedRewards", fields, ClaimRewardsResult ) {
			gateLatestContent = true,
			forceRestartOnUpdate = true,
			metadataValidationType = Transaction.MetadataValidationType.None
		};
		TransactionManager.instance.AddTransaction( trans );
	}

	private void ClaimRewardsResult( TransactionResult result ) {
		var data = result.data as Dictionary<string, object>;
		var loots = data["loots"] as List<object>;
		if ( loots != null ) {
			var lootsModel = new List<LootModel>();
			if ( loots.Count > 0 ) {
				// Entries that are not dictionaries, or that ConvertLoot returns as null, are
				// dropped, so lootsModel can be shorter than loots.
				foreach ( var loot in loots ) {
					if ( loot is Dictionary<string, object> ) {
						LootModel model = LootUtil.ConvertLoot( loot as Dictionary<string, object> );
						if ( model != null ) {
							lootsModel.Add( model );
						}
					}
				}

				LootHelper.instance.ApplyLoots( lootsModel, true );
			}

			// An empty loots list applies nothing and leaves the reveal dialog unpopulated.
			if ( loots.Count > 0 && m_revealFlowDialog != null ) {
				m_revealFlowDialog.Populate( lootsModel );
			}

			m_revealFlowDialog = null;
		}
	}

	public override void OnUnstack( bool refresh ) {
		base.OnUnstack( refresh );

		Refresh();
	}

	public void Refresh() {
		// Runs as a coroutine because Render waits a frame between rows.
		StartCoroutine( Render() );
	}

	private IEnumerator Render() {
		if ( itemsLayout ) {
			GameObjectUtil.DestroyChildren( itemsLayout.gameObject );
			messageText.gameObject.SetActive( true );

			if ( ActivityFeedManager.instance.items != null ) {
				messageText.gameObject.SetActive( true );
				int rewardCount = 0;
				// The empty message shows only when the feed holds no items at all; a feed with
				// only non-battle items hides it and still adds no rows.
				messageText.gameObject.SetActive( ActivityFeedManager.instance.items.Count == 0 );

				foreach ( var item in ActivityFeedManager.instance.items ) {
					// Only battle items whose reward is still collectible count; for example,
					// three battles with one already claimed give 2.
					if ( item.Type == ActivityFeedItemType.Battle && item.HasCollectibleReward() ) {
						rewardCount++;
					}
				}

				if ( rewardCountText != null ) {
					rewardCountText.text = rewardCount.ToString();
				}

				if ( collectRewardsContainer != null ) {
					var collectLabel = collectRewardsContainer.GetComponentInChildren<Text>();
					var collectButton = collectRewardsContainer.GetComponentInChildren<Button>();
					if ( collectLabel != null & collectButton != null ) {
						if ( rewardCount > 0 ) {
							collectButton.interactable = true;
							collectLabel.text = LocalizationHelper.Instance.GetText( "BattleLog_CollectRewards", 
								new Dictionary<string, string> { { "count", rewardCount.ToString() } } );
						}
						else {
							collectButton.interactable = false;
							collectLabel.text = LocalizationHelper.Instance.GetText( "BattleLog_NoRewardsAvailable", null );
						}
					}
				}

				if ( gridItemPrefab ) {
					for ( int i = 0 ; i < ActivityFeedManager.instance.items.Count ; i++ ) {
						var item = ActivityFeedManager.instance.items[i];
						if ( item.Type != ActivityFeedItemType.Battle ) {
							continue;
						}

						var itemGO = UIUtil.AddChild( itemsLayout.gameObject, gridItemPrefab, false );
						var itemBehaviour = GameObjectUtil.GetComponent<ActivityFeedGridItem>( itemGO, false );
						if ( itemBehaviour != null ) {
							itemBehaviour.Populate( item );
						}

						// Waits until the end of the frame after each row, so a long feed appears
						// row by row.
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}
	}
}
