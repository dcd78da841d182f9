/*
 * Reads the army-versus-army game config and derives hand, deployed and deck sizes and a
 * per-attacker damage modifier from it. Every method fetches the config afresh from the game
 * config manager under the config/army_versus_army key.
 */
using UnityEngine;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
    /// <summary>
    /// Provides helper methods for dealing with Army Versus Army.
    /// </summary>
    public class ArmyVersusArmyHelper
    {
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        private static readonly ArmyVersusArmyHelper m_instance = new ArmyVersusArmyHelper();
        public static ArmyVersusArmyHelper instance
        {
            get { return m_instance; }
        }

        public Jallatro.Data.Config.ArmyVersusArmyConfig GetConfig()
        {
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<Jallatro.Data.Config.ArmyVersusArmyConfig>("config", "army_versus_army");
        }

        public int GetHandSize()
        {
            Jallatro.Data.Config.ArmyVersusArmyConfig config = GetConfig();
            return config.handSize;
        }

        public int GetDeployedSize()
        {
            Jallatro.Data.Config.ArmyVersusArmyConfig config = GetConfig();
            return config.deployedSize;
        }

        public int GetDeckSize()
        {
            Jallatro.Data.Config.ArmyVersusArmyConfig config = GetConfig();
            return config.deckSize;
        }

        /// <summary>
        /// The modifier is the weapon-type multiplier times the global damage multiplier; for
        /// example, a ranged multiplier of 1.2 and a damage multiplier of 0.5 give 0.6.
        /// </summary>
        public float GetDPSModifier(GameObject attacker)
        {
            Jallatro.Data.Config.ArmyVersusArmyConfig config = GetConfig();

            float dpsModifier = 1;
            WeaponType weaponType = Jallatro.Utils.PlayMakerUtil.GetUnitWeaponType(attacker);
            if (weaponType == WeaponType.Caster)
            {
                dpsModifier = config.casterDamageMultiplier;
            }
            else if (weaponType == WeaponType.Ranged)
            {
                dpsModifier = config.rangedDamageMultiplier;
            }
            else
            {
                // Any weapon type other than Caster or Ranged uses the melee multiplier.
                dpsModifier = config.meleeDamageMultiplier;
            }

            float damageMultiplier = config.damageMultiplier;
            dpsModifier *= damageMultiplier;

            return dpsModifier;
        }
    }
}
