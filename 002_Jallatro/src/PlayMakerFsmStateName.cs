/*
 * Holds FSM state names as shared static strings, so code can refer to states by field rather than
 * retyping the text.
 */
using UnityEngine;
using HutongGames;

public class PlayMakerFsmStateName
{
    public static string FULL_CHARGE = "Full Charge";
    public static string AMBUSH_ENTER = "Ambush Enter";
}
