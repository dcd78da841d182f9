/*
 * Sends the global event eventToTrigger each time SwapHero's current hero enters this trigger. The
 * component is removed after destroyAfterTrigger such entries; a value of 0 or less keeps it.
 */
using UnityEngine;


using HutongGames.PlayMaker;

public class FTUEEventTrigger : MonoBehaviour {

	public string eventToTrigger;
	public int destroyAfterTrigger = 1;
	
	private int m_triggers = 0;

	void Awake () {
	}

	void OnTriggerEnter(Collider other) {

		if( other && other.GetComponent<Collider>() && SwapHero.instance && SwapHero.instance.currentHero && other.GetComponent<Collider>().gameObject == SwapHero.instance.currentHero ){
			Jallatro.Utils.PlayMakerUtil.SendGlobalEvent(eventToTrigger, null);
			m_triggers++;
		}

		if( destroyAfterTrigger > 0 && m_triggers >= destroyAfterTrigger ){
			Destroy(this);
		}

	}

}
