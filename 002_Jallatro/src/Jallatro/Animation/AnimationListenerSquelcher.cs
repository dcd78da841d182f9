using UnityEngine;

namespace Jallatro.Animation
{
    public class AnimationListenerSquelcher : MonoBehaviour
    {
        private void DamageEnemy()
        {
            //This function is unused, but should not be removed...
            //Referenced in animation library for JSON data
        }

        private void DeathAnimationEnd()
        {
            //This function is unused, but should not be removed...
            //Referenced in animation library for JSON data
        }

        private void ShowWeaponTrail()
        {
            //This function is unused, but should not be removed...
            //Referenced in animation library for JSON data
        }

        private void HideWeaponTrail()
        {
            //This function is unused, but should not be removed...
            //Referenced in animation library for JSON data
        }

    }
}
