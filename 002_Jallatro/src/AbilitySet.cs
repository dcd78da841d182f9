using System;
using System.Collections.Generic;

using HutongGames.PlayMaker;

using UnityEngine;

using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class AbilitySet : MonoBehaviour {
    [Serializable]
    public class Ability {
        public PlayMakerFSM abilityTemplate;
    }

    public Ability[] abilities;

    // -1 indicates to disable usage of forced rank.
    public int forcedRank = -1;

    // Keep track of attached abilities.
    private List<PlayMakerFSM> m_attachedAbilities = new List<PlayMakerFSM>();

    public Ability[] GetUnlockedAbilities(UnitItemModel model) {
        Ability[] unlockedAbilities = null;

        if (model != null) {
            int rank = (forcedRank >= 0) ? forcedRank : model.rank;
            int numUnlockedAbilities = Math.Min(rank, abilities.Length);
            unlockedAbilities = new Ability[numUnlockedAbilities];

            Array.Copy(abilities, unlockedAbilities, numUnlockedAbilities);
        }

        return unlockedAbilities;
    }

    public void AttachAbilities() {
        bool isMapAdventureScene = GameHelper.GetGameManagerComponent<UserCitySceneController>() != null;

        UnitItemModel model = ItemUtil.GetItemModel(gameObject, false) as UnitItemModel;
        Ability[] unlockedAbilities = GetUnlockedAbilities(model);
        if (unlockedAbilities == null) {
            return;
        }

        for (int i = 0; i < unlockedAbilities.Length; ++i) {
            Ability ability = unlockedAbilities[i];

            if (ability.abilityTemplate == null) {
                Debug.LogWarning("Missing ability inside template.", this);
                continue;
            }

            // Check for passive stat modifiers. Those are the only abilities we wanna attach to units in the city
            // scene. We're currently using FSM template name to avoid hardcoading some kind of custom ability ID in
            // each unit.
            if (isMapAdventureScene && !ability.abilityTemplate.FsmTemplate.name.Contains("PassiveStatModifierAbility")) {
                continue;
            }

            PlayMakerFSM newAbility = Instantiate(ability.abilityTemplate) as PlayMakerFSM;
            newAbility.gameObject.name = ability.abilityTemplate.gameObject.name;
            newAbility.transform.parent = gameObject.transform;
            newAbility.transform.localPosition = Vector3.zero;

            // Ensure all current abilities are passed the unit item level.
            if (model != null) {
                int abilityLevel = UnitItemUtil.GetAbilityLevel(model, i + 1);
                FsmInt fsmLevel = newAbility.FsmVariables.GetFsmInt(PlayMakerVariable.LEVEL);
                fsmLevel.Value = abilityLevel;
            }

            // Track the attached ability.
            m_attachedAbilities.Add(newAbility);

            // On some abilities, we create cosmetic attack effects. These effects will only be destroyed if there is a
            // ownership definition. We want to make sure we cache these effects, because destroying the objects
            // repeatedly would cause an unnecessary overhead.
            FsmGameObject[] fsmGameObjects = newAbility.FsmVariables.GameObjectVariables;
            foreach (FsmGameObject goData in fsmGameObjects) {
                if (goData.Value != null) {
                    MonoBehaviourSingleton<PFXManager>.instance.Cache(goData.Value);
                }
            }
        }
    }

    private void DetachAbilities() {
        foreach (PlayMakerFSM ability in m_attachedAbilities) {
            Debug.Log("TODO: Figure out if we can destroy these, though this isn't a big deal given this is a debug function");
            ability.enabled = false;
        }

        m_attachedAbilities.Clear();
    }

    public void Reapply() {
        DetachAbilities();
        AttachAbilities();
    }
}
