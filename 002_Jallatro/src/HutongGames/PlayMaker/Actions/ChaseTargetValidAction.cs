/*
 * Decides whether the owner can reach its target, writes the target or null into storeResult, and
 * fires ifValid or ifInvalid. Melee units need a path from Locomotion; every other weapon type
 * needs the target strictly inside UnitStats.AttackRange. With everyFrame set, the check repeats
 * on each update while the battle manager exists and reports the battle unfinished, firing an
 * event every time.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
  [TooltipAttribute("Determine if the chase target is on an accessible path.")]

  [ActionCategory("Jallatro")]
  public class ChaseTargetValidAction : FsmStateAction
  {

    public FsmOwnerDefault fsmOwnerObject;
    public FsmOwnerDefault fsmTargetObject;

    [HutongGames.PlayMaker.Tooltip("Event to send if the target is valid.")]
    public FsmEvent ifValid;

    [HutongGames.PlayMaker.Tooltip("Event to send if the target is invalid.")]
    public FsmEvent ifInvalid;

    [HutongGames.PlayMaker.Tooltip("Repeat every frame.")]
    public bool everyFrame;

    [HutongGames.PlayMaker.Tooltip("Store the result in a gameobject variable.")]
    public FsmGameObject storeResult;

    public override void OnEnter()
    {
      DoValidateTarget();

      if (!everyFrame)
      {
        Finish();
      }
    }

    public override void OnUpdate()
    {
      if (BattleManager.instance != null && !BattleManager.instance.isBattleComplete) {
        DoValidateTarget();  
      }
    }

    void DoValidateTarget()
    {
      bool valid = false;

      GameObject ownerObj = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
      GameObject targetObj = Fsm.GetOwnerDefaultTarget(fsmTargetObject);

      WeaponType weaponType = Jallatro.Utils.PlayMakerUtil.GetUnitWeaponType(ownerObj);

      // A missing target is invalid for every weapon type. A melee owner without Locomotion also
      // stays invalid.
      if (targetObj == null)
      {
        valid = false;
      }
      else if (weaponType == WeaponType.Melee)
      {
        Locomotion loc = ownerObj.GetComponent<Locomotion>();
        if (loc != null)
        {
          valid = loc.CanPathToPosition(targetObj.transform.position);
        }
      }
      else if (weaponType != WeaponType.Melee)
      {
        float dist = Vector3.Distance(ownerObj.transform.position, targetObj.transform.position);
        float attackRange = 0.0f;
        UnitStats stats = ownerObj.GetComponent<UnitStats>();
        // Without UnitStats the range stays 0, so no distance can pass.
        if (stats != null) {
          attackRange = stats.AttackRange;
        }
        // The comparison is strict: with a range of 5, a distance of 4.9 is valid and exactly 5 is
        // not.
        if (dist < attackRange) {
          valid = true;
        }
        else {
          valid = false;
        }
      }

      if (valid)
      {
        storeResult.Value = targetObj;
        Fsm.Event(ifValid);
      }
      else
      {
        storeResult.Value = null;
        Fsm.Event(ifInvalid);
      }
    }
  }
}
