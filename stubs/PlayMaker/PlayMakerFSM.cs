// Stand-in for PlayMaker's global-namespace components: PlayMakerFSM (runs its Fsm from the player loop)
// and FsmTemplate (a named asset; no FSM data is loaded from it).
using HutongGames.PlayMaker;
using UnityEngine;

public class FsmTemplate : ScriptableObject
{
}

public class PlayMakerFSM : MonoBehaviour
{
    [SerializeField] private Fsm fsm;
    [SerializeField] private FsmTemplate fsmTemplate;

    public Fsm Fsm
    {
        get
        {
            if (fsm == null) fsm = new Fsm();
            else if (fsm.Owner != null && fsm.Owner != this) fsm = fsm.Copy();   // Instantiate shared the template's Fsm: take an own copy
            fsm.Owner = this;
            return fsm;
        }
    }

    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public FsmVariables FsmVariables => Fsm.Variables;
    public FsmTemplate FsmTemplate => fsmTemplate;
    public string ActiveStateName => Fsm.ActiveStateName;

    public void SetFsmTemplate(FsmTemplate template) { fsmTemplate = template; }

    public static void BroadcastEvent(string fsmEventName)
    {
        foreach (var target in FindObjectsOfType<PlayMakerFSM>()) target.Fsm.ReceiveEvent(fsmEventName);
    }

    private void Start() { Fsm.Start(); }
    private void Update() { Fsm.Update(); }
}
