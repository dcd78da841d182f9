/*
 * Acts when a living guardian-layer unit that has an Attack component was spawned from a plot. It
 * activates every ambush on that plot and hands its chase target to idle allies from the same
 * plot's spawn points. DoAction filters the owner first, then TriggerAmbushes and
 * ShareTargetWithAllies both walk the children of the plot object. The action finishes on entry
 * whatever happens.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
  [TooltipAttribute("Aggros all the allies that share a plot with this unit")]
  
  [ActionCategory("Jallatro")]
  public class AggroAlliesOnSamePlotAction : FsmStateAction
  {
    [RequiredField]
    public FsmOwnerDefault ownerTarget;
    public FsmGameObject chaseTargetFsm;

    public override void OnEnter()
    {
      DoAction();
      Finish();
    }

    void DoAction()
    {

      if (chaseTargetFsm == null)
      {
        return;
      }

      GameObject chaseTarget = chaseTargetFsm.Value;

      if (chaseTarget == null)
      {
        return;
      }

      var optionalOwner = Fsm.GetOwnerDefaultTarget(ownerTarget);

      // Only guardian-layer owners spread aggro; any other layer exits here.
      if (optionalOwner.layer != Layers.GUARDIANS)
        return;

      var destroyableObject = optionalOwner.GetComponent<DestroyableObject>();

      if (destroyableObject == null || destroyableObject.destroyed)
        return;

      var attack = optionalOwner.GetComponent<Attack>();

      if (attack == null)
        return;

      var spawnedFromPlot = optionalOwner.GetComponent<SpawnedFromPlot>();

      if (spawnedFromPlot != null)
      {
        var plot = spawnedFromPlot.plot;
        if (plot != null)
        {
          TriggerAmbushes(plot);
          ShareTargetWithAllies(plot, optionalOwner, attack, chaseTarget);
          
        }
      }
    }

    void TriggerAmbushes(GameObject plot)
    {
      var ambushes = plot.GetComponentsInChildren<AmbushActivator>();

      foreach (var ambush in ambushes)
      {
        ambush.ActivateAmbush();
      }

    }
    
    void ShareTargetWithAllies(GameObject plot, GameObject activator, Attack activatorAttack, GameObject chaseTarget)
    {
      // An ally is skipped if it is missing, is the activator, is destroyed, lacks Attack or a
      // PlayMakerFSM, already has an Attack target, is in the AGGRO state, or already holds a
      // ChaseTarget or AttackTarget variable.
      var spawnPoints = plot.GetComponentsInChildren<SpawnPoint>();

      List<GameEventData> gameEvents = new List<GameEventData>();

      foreach (var spawnPoint in spawnPoints)
      {
        var other = spawnPoint.spawnedUnit;

        if (other == null)
          continue;

        if (other == activator)
          continue;
      
        var otherDestroyable = other.GetComponent<DestroyableObject>();

        if (otherDestroyable == null || otherDestroyable.destroyed)
          continue;

        var otherAttack = other.GetComponent<Attack>();

        if (otherAttack == null)
          continue;

        if (otherAttack.Target != null)
          continue;

        var fsm = other.GetComponent<PlayMakerFSM>();

        if (fsm == null)
          continue;

        if (fsm.ActiveStateName == "AGGRO")
          continue;

        if (fsm.FsmVariables.GetFsmGameObject("ChaseTarget").Value != null)
          continue;

        if (fsm.FsmVariables.GetFsmGameObject("AttackTarget").Value != null)
          continue;

        // Both FSM variables get the shared chase target, while the event payload below carries
        // the activator's current Attack target instead.
        fsm.FsmVariables.GetFsmGameObject("ChaseTarget").Value = chaseTarget;
        fsm.FsmVariables.GetFsmGameObject("AttackTarget").Value = chaseTarget;

        var eventData = new FsmEventData();
        eventData.GameObjectData = activatorAttack.Target;

        gameEvents.Add(new GameEventData { receiver = other, eventName = "AGGRO", playMakerEventData = eventData});
      }

      // Events are sent only after the loop, so every qualifying ally has its targets written
      // before any of them receives AGGRO.
      foreach (GameEventData gameEvent in gameEvents)
      {
        Jallatro.Utils.GameEventUtil.SendGameObjectEvent(gameEvent, false);
      }
    }
  }
}
