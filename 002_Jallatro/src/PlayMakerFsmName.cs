/*
 * Names used to look up PlayMaker FSMs on a GameObject; SpawnUnits uses NPC.
 */
using UnityEngine;

public class PlayMakerFsmName {

	public static string ACTIVE_ABILITY = "ACTIVE_ABILITY";
	public static string GAME = "GAME";
	public static string NPC = "NPC";
}
