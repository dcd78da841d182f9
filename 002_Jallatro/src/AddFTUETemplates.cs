using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers the FTUE templates with the FTUE manager on awake.
/// </summary>
public class AddFTUETemplates : MonoBehaviour
{
    public List<FsmTemplate> ftueTemplates = new List<FsmTemplate>();

    void Awake()
    {
        MonoBehaviourSingleton<FTUEManager>.instance.SetFTUETemplates(ftueTemplates);
    }
}
