/*
 * A grid cell that shows one ability's icon and, when clicked, opens an ability preview dialog for
 * that ability. A null ability hides the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;

public class ItemPreviewAbilityGridItem : MonoBehaviour
{
    public Image abilityIcon;

    AbilitySet.Ability m_ability;

    /** Populate Methods **/
    public void Populate(AbilitySet.Ability ability)
    {
        m_ability = ability;

        if (abilityIcon != null)
        {
            if (m_ability != null)
            {
                abilityIcon.sprite = SpriteHelper.instance.GetAbilityIcon(m_ability);
            }
            else
            {
                // Once hidden, the icon stays hidden, because populating later with a real ability
                // sets the sprite but does not reactivate it.
                abilityIcon.gameObject.SetActive(false);
            }
        }
    }

    public void OnClick()
    {
        UnitAbilityPreviewDialog dialog = DialogManager.instance.StackDialog<UnitAbilityPreviewDialog>();
        if (dialog != null)
        {
            // Passes the stored ability as it is, which may be null if the cell was populated with
            // nothing.
            dialog.Populate(m_ability);
        }
    }
}
