/*
 * Spawns the trail prefab as a child of the caster's weapon, centred on it, stores the instance in
 * storeObject and finishes in the same frame. Because of the break, only the first Weapon returned
 * by GetComponentsInChildren gets a trail. If there is no weapon, nothing is spawned or stored.
 */
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
  [TooltipAttribute("Add weapon trail to weapon component")]

  [ActionCategory("Jallatro")]
  public class AddWeaponTrailAction : FsmStateAction
  {
    public FsmOwnerDefault casterFsmGameObject;

    [RequiredField]
    [TooltipAttribute("Trail prefab to attach")]
    public FsmGameObject trailPrefab;

    public FsmGameObject storeObject;

    public override void Reset()
    {
      trailPrefab = null;
      storeObject = null;
    }

    public override void OnEnter()
    {
      GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);

      Weapon[] weapons = caster.GetComponentsInChildren<Weapon>();

      foreach (var weapon in weapons)
      {
        GameObject trail = GameObject.Instantiate(trailPrefab.Value) as GameObject;
        Transform trailXfrm = trail.transform;
        trailXfrm.parent = weapon.transform;

        trailXfrm.localPosition = Vector3.zero;

        storeObject.Value = trail;
        break;
      }


      Finish();

    }


  }
}
