/*
 * Keeps the list of user events the server returns and brings local state in line with it.
 * Initialize clears state, then either parses a TransactionResult passed in (UserManager passes
 * its GetUserData result) or sends a GetUserEventData transaction whose callback does the same
 * parsing. For each active schedule that has a matching server event, it copies the server's
 * resource, energy and energy-timer values into UserManager's metadata and may queue an info
 * dialog. Archived gacha box and quest names are reset by coroutines once those managers are
 * ready. Leaderboard results are rewritten in place into typed models before the caller's callback
 * reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Parse;

using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Data.Idle;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Data.Entry;

public class UserEventManager : MonoBehaviourSingleton<UserEventManager> {
	//================================================================================
	// Properties
	//================================================================================

	public bool initialized { get; private set; }
	/// <summary>
	/// Reset clears this; while it is true, both result handlers skip the payload.
	/// </summary>
	public bool disabled { get; private set; }

	/// <summary>
	/// The list object is replaced only by Reset; each event-data result clears it and fills it
	/// again.
	/// </summary>
	public List<UserEventModel> events { get; private set; }

	//================================================================================
	// Initialization
	//================================================================================
	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public void Initialize(TransactionResult result = null) {
		// Reset leaves the manager uninitialized until a result is processed, which on the remote
		// path happens later, in the transaction callback.
		Reset();

		if(result != null) {
			OnGetUserEventData(result);
		} else {
			GetUserEventData();
		}
	}

	public void Reset() {
		initialized = false;
		disabled = false;
		events = new List<UserEventModel>();
	}

	//================================================================================
	// Initialization (Helpers)
	//================================================================================
	private void CheckTransactionResultForDisabledWarning(TransactionResult result) {
	}

	//================================================================================
	// Initialization (GetUserEventData)
	//================================================================================
	private void GetUserEventData() {
		Transaction transaction = new Transaction("GetUserEventData", OnGetUserEventData);
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
	}

	private void OnGetUserEventData(TransactionResult result) {
		initialized = true;
		// Clearing here means each result replaces the list instead of adding to it.
		events.Clear();
		
		CheckTransactionResultForDisabledWarning(result);
		if(!disabled) {
			// If the payload is not a dictionary, events stays empty, but initialized is still set
			// and the HUD is still refreshed.
			Dictionary<string, object> parameters = result.data as Dictionary<string, object>;
			if(parameters != null) {
				UserMetadataModel metaDataModel = null;
				if(parameters.ContainsKey("metadata")) {
					// If the metadata entry is missing or is not a ParseObject, metaDataModel
					// stays null and the resource sync below is skipped.
					ParseObject metadata = parameters["metadata"] as ParseObject;
					if(metadata != null) {
						metaDataModel = new UserMetadataModel(metadata);
					}
				}
				if(parameters.ContainsKey("userEvents")) {
					List<object> userEventParseObjects = parameters["userEvents"] as List<object>;
					if(userEventParseObjects != null) {
						// foreach casts each element to ParseObject, so any other element type
						// throws here.
						foreach(ParseObject userEventParseObject in userEventParseObjects) {
							UserEventModel userEvent = new UserEventModel(userEventParseObject);
							events.Add(userEvent);
						}

						List<UserEventScheduleConfig> activeScheduleConfigs = UserEventHelper.instance.GetActiveScheduleConfigs();

						if(activeScheduleConfigs != null) {
							foreach(UserEventScheduleConfig activeScheduleConfig in activeScheduleConfigs) {
								string scheduleName = activeScheduleConfig.name;
								
								UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(activeScheduleConfig.templateName);
								if(templateConfig != null) {
									// Linear search by name: a schedule gets sync and a dialog
									// only when the server sent an event whose name equals the
									// schedule name.
									bool added = false;
									foreach(UserEventModel userEvent in events) {
										if(userEvent.name == scheduleName) {
											added = true;
											break;
										}
									}
									if(added) {
										// Syncing requires a loaded local user with metadata and a
										// server copy; without them the dialog check below still
										// runs.
										if(UserManager.instance.initialized && UserManager.instance.metadata != null && metaDataModel != null) {
											string resourceType = templateConfig.resourceType;
											if(!string.IsNullOrEmpty(resourceType)) {
												int serverAmount = metaDataModel.GetResourceAmount(resourceType);
												int localAmount = UserManager.instance.metadata.GetResourceAmount(resourceType);
												// The server value wins: for example, server 12 and
												// local 9 sets local to 12 and logs 9->12.
												if(serverAmount != localAmount) {
													UserManager.instance.metadata.SetResourceAmount(resourceType, serverAmount);
													Debug.Log("Syncing event resource "+ resourceType +" "+ localAmount +"->"+ serverAmount);
												}
											}


											string energyType = null;
											// Only campaign and PVP templates name an energy
											// resource; other template types leave energyType null
											// and skip the energy sync.
											switch(templateConfig.type) {
												case UserEventType.Campaign:
													energyType = CampaignHelper.instance.GetEnergyType(templateConfig.campaignName);
													break;
												case UserEventType.PVP:
													energyType = "PVPEnergy";
													break;
											}
											if(!string.IsNullOrEmpty(energyType)) {
												int serverEnergyAmount = metaDataModel.GetResourceAmount(energyType);
												int localEnergyAmount = UserManager.instance.metadata.GetResourceAmount(energyType);
												if(serverEnergyAmount != localEnergyAmount) {
													UserManager.instance.metadata.SetResourceAmount(energyType, serverEnergyAmount);
													Debug.Log("Syncing event energy "+ energyType +" "+ localEnergyAmount +"->"+ serverEnergyAmount);
												}

												// The energy timer is synced the same way, with the
												// server value overwriting the local one.
												int serverEnergyTimerAmount = metaDataModel.GetResourceTimer(energyType);
												int localEnergyTimerAmount = UserManager.instance.metadata.GetResourceTimer(energyType);
												if(serverEnergyTimerAmount != localEnergyTimerAmount) {
													UserManager.instance.metadata.SetResourceTimer(energyType, serverEnergyTimerAmount);
													Debug.Log("Syncing event energy timer "+ energyType +" "+ localEnergyTimerAmount +"->"+ serverEnergyTimerAmount);
												}
											}
										}

										bool shouldShowDialog = true;
										bool hasSeen = LocalStorage.Get(LocalStorage.GetHasSeenKey(scheduleName), false);
										// The dialog is suppressed only when it has been seen, the
										// timeout is positive, a last-seen time is stored and less
										// than the timeout has passed. For example, timeout 3600
										// with 600 elapsed suppresses it, while 4000 elapsed shows
										// it; a timeout of 0 shows it on every result.
										if(hasSeen && templateConfig.infoDialogTimeoutPeriod > 0) {
											int lastSeenAt = LocalStorage.Get(LocalStorage.GetLastSeenKey(scheduleName), 0);
											if(lastSeenAt > 0) {
												int secondsSinceSeen = TimeHelper.instance.GetTimeElapsedSinceEvent(lastSeenAt);

												if(secondsSinceSeen < templateConfig.infoDialogTimeoutPeriod) {
													shouldShowDialog = false;
												}
											}
										}

										if(shouldShowDialog) {
											IdleAction ev = new DisplayUserEventDialogIdleAction {
												scheduleName = scheduleName,

												priority = IdleActionManager.instance.GetActionPriority<DisplayUserEventDialogIdleAction>()
											};

											IdleActionManager.instance.QueueAction(ev, false);
										}
									}
								}
							}
						}
					}
					// archived gacha user events
					if(parameters.ContainsKey("archivedGachaBoxNames")) {
						// Runs even when userEvents is absent. The as-cast passes null for a
						// non-list value, and the coroutines then do nothing after their wait.
						StartCoroutine(ResetGachaBoxProgress(parameters["archivedGachaBoxNames"] as List<object>));
					}
					if(parameters.ContainsKey("archivedQuestNames")) {
						StartCoroutine(ResetQuestProgress(parameters["archivedQuestNames"] as List<object>));
					}
				}
			}
		}

		// Runs for every result, including disabled or unparsed ones. Unity's bool conversion
		// skips the refresh when the HUD or its panel is missing or destroyed.
		if(HUDManager.instance && HUDManager.instance.featureButtonsPanel) {
			HUDManager.instance.featureButtonsPanel.RefreshUserEventButtons();
		}
	}

	private IEnumerator ResetGachaBoxProgress(List<object> gachaBoxNames) {
		// Polls every 0.1 seconds; the coroutine never reaches the reset until the gacha manager
		// reports initialized.
		while(!GachaBoxManager.instance.initialized) {
			yield return new WaitForSeconds(0.1f);
		}
		if(gachaBoxNames != null) {
			foreach(object gachaBoxName in gachaBoxNames) {
				// A non-string entry becomes a null name through the as-cast; entries with no
				// matching box are skipped.
				GachaBoxEntry gachaBoxEntry = GachaBoxManager.instance.GetGachaBoxEntryByName(gachaBoxName as string);
				if(gachaBoxEntry != null) {
					gachaBoxEntry.ResetProgress();
				}
			}
		}
	}

	private IEnumerator ResetQuestProgress(List<object> questNames) {
		// Same wait as above, but for the quest manager; only quests currently active by that name
		// are reset.
		while(!QuestManager.instance.initialized) {
			yield return new WaitForSeconds(0.1f);
		}
		if(questNames != null) {
			foreach(object questName in questNames) {
				QuestEntry questEntry = QuestManager.instance.GetActiveQuestByName(questName as string);
				if(questEntry != null) {
					questEntry.Reset();
				}
			}
		}
	}

	//================================================================================
	// Get Leaderboard
	//================================================================================
	public void GetUserEventLeaderboard(string name, int page = 0, Transaction.TransactionResultDelegate callback = null) {
		// Wraps the caller's callback so that the result is converted into models before the
		// caller reads it.
		Transaction.TransactionResultDelegate delegatedCallback = (TransactionResult result) => {
			OnGetUserEventLeaderboard(result);
			if(callback != null) {
				callback(result);
			}
		};
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("name", name);
		parameters.Add("page", page);
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Transaction("GetUserEventLeaderboard", parameters, delegatedCallback));
	}

	private void OnGetUserEventLeaderboard(TransactionResult result) {
		// A leaderboard response also marks the manager initialized, even if event data has not
		// arrived yet.
		initialized = true;
		
		CheckTransactionResultForDisabledWarning(result);
		if(!disabled) {
			Dictionary<string, object> parameters = result.data as Dictionary<string, object>;
			if(parameters != null) {
				// Convert raw Parse users to user info models
				List<UserLeaderboardInfoModel> users = new List<UserLeaderboardInfoModel>();
				// The indexer throws KeyNotFoundException when the users key is absent.
				List<object> rawUsers = parameters["users"] as List<object>;
				if(rawUsers != null) {
					foreach(Dictionary<string, object> rawUser in rawUsers) {
						// Each raw dictionary is serialized to JSON and deserialized again, so
						// Newtonsoft maps its keys onto UserLeaderboardInfoModel's members.
						UserLeaderboardInfoModel leaderboardUser = (UserLeaderboardInfoModel)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(rawUser), typeof(UserLeaderboardInfoModel));
						users.Add(leaderboardUser);
					}
				}
				// Overwrites the users entry in the shared result data, so the wrapped callback
				// receives a List of UserLeaderboardInfoModel instead of raw dictionaries.
				parameters["users"] = users;
			}
		}
	}
}
