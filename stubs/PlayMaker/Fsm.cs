// Stand-in for PlayMaker's FSM runtime (Fsm, FsmState, FsmStateAction, events, owner/target helpers).
// A host builds the state graph in code, or an FsmTemplate reads it from its data file; a small runner enters states,
// runs their actions' OnEnter/OnUpdate/OnExit and follows transitions on events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmEvent
    {
        public FsmEvent(string name) { Name = name; }
        public string Name { get; set; }
        public static FsmEvent Finished { get; } = new FsmEvent("FINISHED");
        public override string ToString() => Name;
    }

    [Serializable]
    public class FsmEventData
    {
        public GameObject GameObjectData;
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    [Serializable]
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }

    [Serializable]
    public class FsmEventTarget
    {
        /// <summary>
        /// Only three targets are defined here, while PlayMaker's EventTarget also sends to a named
        /// FSM on a game object, an FSM component, the host FSM or sub-FSMs.
        /// </summary>
        public enum EventTarget { Self, GameObject, BroadcastAll }

        public EventTarget target;
        public FsmBool excludeSelf = false;
        public FsmOwnerDefault gameObject;
        public FsmBool sendToChildren = false;
    }

    public static class FsmTime
    {
        public static float RealtimeSinceStartup => Time.realtimeSinceStartup;
    }

    [Serializable]
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; set; }
        public GameObject Owner { get; set; }
        public FsmState State { get; set; }
        public bool Finished { get; set; }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }
        public void Finish() { Finished = true; }

        // As PlayMaker: an action's variable slots that name an FSM variable use that variable (the FSM's own, shared by
        // its actions and the game's code), the owner default's game object slot too.
        internal void BindVariables(FsmVariables variables)
        {
            foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                object value = f.GetValue(this);
                if (value is NamedVariable v) f.SetValue(this, variables.Bind(v));
                else if (value is FsmOwnerDefault o && o.GameObject != null && o.GameObject.UseVariable)
                    f.SetValue(this, new FsmOwnerDefault { OwnerOption = o.OwnerOption, GameObject = (FsmGameObject)variables.Bind(o.GameObject) });
                else if (value is NamedVariable[] array)
                {
                    var bound = (NamedVariable[])array.Clone();
                    for (int i = 0; i < bound.Length; i++) bound[i] = variables.Bind(array[i]);
                    f.SetValue(this, bound);
                }
            }
        }

        internal FsmStateAction Copy()
        {
            var c = (FsmStateAction)MemberwiseClone();
            foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.GetValue(this) is NamedVariable v) f.SetValue(c, v.Copy());
            return c;
        }
    }

    // A state: its actions and its transitions (event name -> target state name).
    [Serializable]
    public class FsmState
    {
        public FsmState(Fsm fsm) { Fsm = fsm; }
        public Fsm Fsm { get; set; }
        public string Name { get; set; } = "";
        public FsmStateAction[] Actions { get; set; } = new FsmStateAction[0];
        /// <summary>
        /// Transitions are an event-name-to-state-name map here, while PlayMaker keeps an array of
        /// FsmTransition objects on each state.
        /// </summary>
        public Dictionary<string, string> Transitions { get; set; } = new Dictionary<string, string>();
        public float StateTime { get; set; }
        public float RealStartTime { get; private set; }
        public bool Finished { get; private set; }

        internal FsmState Copy(Fsm fsm) => new FsmState(fsm)
        {
            Name = Name, Actions = Actions.Select(a => a.Copy()).ToArray(), Transitions = new Dictionary<string, string>(Transitions)
        };

        internal void Enter()
        {
            StateTime = 0f; Finished = false;
            RealStartTime = FsmTime.RealtimeSinceStartup;
            foreach (var a in Actions)
            {
                a.Fsm = Fsm; a.Owner = Fsm.GameObject; a.State = this; a.Finished = false;
                a.BindVariables(Fsm.Variables);
                a.OnEnter();
                if (Fsm.ActiveState != this) return;   // an action moved the FSM on
            }
            CheckFinished();
        }

        internal void Update()
        {
            StateTime += Time.deltaTime;
            if (Finished) return;
            foreach (var a in Actions.Where(a => !a.Finished).ToList())
            {
                a.OnUpdate();
                if (Fsm.ActiveState != this) return;
            }
            CheckFinished();
        }

        internal void Exit()
        {
            foreach (var a in Actions) a.OnExit();
        }

        private void CheckFinished()
        {
            if (Fsm.ActiveState != this || !Actions.All(a => a.Finished)) return;
            Finished = true;   // FINISHED goes out once per entry
            Fsm.Event(FsmEvent.Finished);
        }
    }

    [Serializable]
    public class Fsm
    {
        public string Name { get; set; } = "FSM";
        public MonoBehaviour Owner { get; set; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public FsmVariables Variables { get; set; } = new FsmVariables();

        // The state graph, set up in code or read from a template's data file.
        public FsmState[] States { get; set; } = new FsmState[0];
        public string StartState { get; set; }
        public Dictionary<string, string> GlobalTransitions { get; set; } = new Dictionary<string, string>();
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState != null ? ActiveState.Name : "";

        // Every event this FSM received, in order (events its own actions sent included).
        public List<string> EventLog { get; private set; } = new List<string>();
        public string LastEventName => EventLog.Count > 0 ? EventLog[EventLog.Count - 1] : null;

        public static FsmEventData EventData { get; set; }
        /// <summary>
        /// Only creates an empty EventData when none exists and records no sender, unlike
        /// PlayMaker, which fills in the sending FSM, state and action.
        /// </summary>
        public static void SetEventDataSentByInfo() { if (EventData == null) EventData = new FsmEventData(); }

        // An own copy of this FSM (graph, variables), not yet started; PlayMakerFSM takes one when Instantiate shared it.
        internal Fsm Copy()
        {
            var c = (Fsm)MemberwiseClone();
            c.Owner = null; c.ActiveState = null; c.EventLog = new List<string>();
            c.Variables = Variables.Copy();
            c.GlobalTransitions = new Dictionary<string, string>(GlobalTransitions);
            c.States = States.Select(s => s.Copy(c)).ToArray();
            return c;
        }

        public FsmState GetState(string name) => States.FirstOrDefault(s => s.Name == name);
        public FsmInt GetFsmInt(string name) => Variables.GetFsmInt(name);

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject?.Value;
        }

        // Enters the start state (PlayMakerFSM.Start calls this).
        public void Start()
        {
            if (ActiveState == null && !string.IsNullOrEmpty(StartState)) SetState(StartState);
        }

        // Runs the active state's unfinished actions for one frame (PlayMakerFSM.Update calls this).
        public void Update() { ActiveState?.Update(); }

        public void SetState(string stateName)
        {
            var next = GetState(stateName);
            if (next == null) { Debug.LogError("Fsm " + Name + ": no state " + stateName); return; }
            ActiveState?.Exit();
            ActiveState = next;
            next.Enter();
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) ReceiveEvent(fsmEvent.Name);
        }

        public void Event(FsmEventTarget eventTarget, string fsmEventName)
        {
            if (eventTarget == null || eventTarget.target == FsmEventTarget.EventTarget.Self) { ReceiveEvent(fsmEventName); return; }
            bool excludeSelf = eventTarget.excludeSelf != null && eventTarget.excludeSelf.Value;
            IEnumerable<PlayMakerFSM> targets;
            if (eventTarget.target == FsmEventTarget.EventTarget.BroadcastAll)
                targets = UnityEngine.Object.FindObjectsOfType<PlayMakerFSM>();
            else
            {
                var go = GetOwnerDefaultTarget(eventTarget.gameObject);
                if (go == null) return;
                bool children = eventTarget.sendToChildren != null && eventTarget.sendToChildren.Value;
                targets = children ? go.GetComponentsInChildren<PlayMakerFSM>() : go.GetComponents<PlayMakerFSM>();
            }
            foreach (var fsm in targets.ToList())
                if (!(excludeSelf && fsm.Fsm == this)) fsm.Fsm.ReceiveEvent(fsmEventName);
        }

        // Records the event, then follows the active state's transition for it, or else a global one.
        internal void ReceiveEvent(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            EventLog.Add(name);
            string target = null;
            if (ActiveState != null && ActiveState.Transitions.TryGetValue(name, out var t)) target = t;
            else if (GlobalTransitions.TryGetValue(name, out var g)) target = g;
            if (target != null) SetState(target);
        }
    }
}
