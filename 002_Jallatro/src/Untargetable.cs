/*
 * At Start, marks the object's DestroyableObject, if any, as untargetable and hides its health
 * bar; ThreatTracker.ApplyThreat then ignores it.
 */
using UnityEngine;
using Jallatro.Utils;

public class Untargetable : MonoBehaviour
{
	private void Start() {
		DestroyableObject destroyableObj = GameObjectUtil.GetComponent<DestroyableObject>(gameObject, false);
		if(null != destroyableObj) {
			destroyableObj.isTargetable = false;
			destroyableObj.showHealthBar = false;
			destroyableObj.HideHealthBar();
		}
	}
}
