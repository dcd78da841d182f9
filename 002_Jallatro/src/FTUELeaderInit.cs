/*
 * On its first Update, adds a PlayMakerFSM for each listed script that matches the battle
 * manifest's campaign name and level and whose incompleteFlag is not yet done. Each FSM runs that
 * script's template. The component then disables itself, so this runs only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class FTUELeaderInit : MonoBehaviour {
	public List<FTUEScript> scripts = new List<FTUEScript>();

	void Update () {
		foreach( FTUEScript script in scripts ) {
			string flag = script.incompleteFlag;
			if( MonoBehaviourSingleton<UserManager>.instance.battleManifest != null && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone(flag) && script.campaignName == MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName && script.level == MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignLevel ) {
				AddTemplate(script);
			}
		}
		enabled = false;
	}

	void AddTemplate(FTUEScript script){
		PlayMakerFSM fsm = gameObject.AddComponent<PlayMakerFSM>();
		fsm.SetFsmTemplate(script.template as FsmTemplate);
	}

	[Serializable]
	public class FTUEScript {
		public string campaignName = "ftue";
		public int level;
		public string incompleteFlag;
		public UnityEngine.Object template;
	};
}
