/*
 * Sends one squad member, chosen by index in SwapHero's hero list, to rally at this object.
 * TriggerSquadMemberRally acts only once per component and defers the work by a frame. The default
 * index of -1, an out-of-range index, a null entry or the current hero all skip the rally;
 * otherwise a Rally component is fetched or added and initialized with this point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Utils;

public class RallySquadMemberPoint : MonoBehaviour
{
    public int squadMemberPosition = -1;

    private bool m_rallyTriggered;

    public void TriggerSquadMemberRally()
    {
        if (!m_rallyTriggered)
        {
            m_rallyTriggered = true;
            StartCoroutine(RallySquadMember());
        }
    }

    private IEnumerator RallySquadMember()
    {
        yield return null; // wait a frame to ensure hero is loaded on scene

        if (SwapHero.instance)
        {
            List<GameObject> squadMembers = SwapHero.instance.heroes;
            if (squadMembers != null && (squadMemberPosition >= 0 && squadMemberPosition < squadMembers.Count) &&
            (squadMembers[squadMemberPosition] != null && squadMembers[squadMemberPosition] != SwapHero.instance.currentHero))
            {
                Rally rallyComp = GameObjectUtil.GetOrCreateComponent<Rally>(squadMembers[squadMemberPosition]);
                if (rallyComp != null)
                {
                    rallyComp.Initialize(gameObject);
                }
            }
        }
    }
}
