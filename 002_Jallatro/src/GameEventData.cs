/*
 * Plain data holder pairing a PlayMaker event payload with its event name and its sender and
 * receiver objects.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class GameEventData {
    public FsmEventData playMakerEventData;

    public GameObject sender;
    public GameObject receiver;

    public string eventName;
}
