// Stand-in for PlayMaker's global-namespace components: PlayMakerFSM (runs its Fsm from the player loop)
// and FsmTemplate (a named asset holding an Fsm, read from the template's data file, see FsmReader).
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class FsmTemplate : ScriptableObject
{
    [JsonConverter(typeof(FsmReader))] public Fsm fsm;
}

// A template's FSM from its data file (Resources.Load<FsmTemplate> fills the asset from the JSON at its path):
// {"fsm":{"startState":"Start","states":[{"name":"Start","actions":[{"type":"SetFTUEStart","ftueName":"FTUECity"}],
//   "transitions":{"FINISHED":"Done"}}, ...],"globalTransitions":{"EVENT":"Start"}}}. An action's type is a class of
// HutongGames.PlayMaker.Actions, its other keys its fields: an Fsm variable takes the value, or {"variable":"Name"} for
// the FSM's variable of that name; an FsmEvent the event's name; an FsmOwnerDefault {"variable":"Name"} for the game
// object in that variable, left out (or reset to none) the owner.
public class FsmReader : JsonConverter<Fsm>
{
    public override bool CanWrite => false;
    public override void WriteJson(JsonWriter writer, Fsm value, JsonSerializer serializer) => throw new NotSupportedException();

    public override Fsm ReadJson(JsonReader reader, Type objectType, Fsm existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var json = JObject.Load(reader);
        var fsm = new Fsm { StartState = (string)json["startState"],
            GlobalTransitions = json["globalTransitions"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>() };
        fsm.States = json["states"].Select(s => new FsmState(fsm)
        {
            Name = (string)s["name"],
            Actions = (s["actions"] ?? new JArray()).Select(a => Action((JObject)a)).ToArray(),
            Transitions = s["transitions"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>()
        }).ToArray();
        return fsm;
    }

    static FsmStateAction Action(JObject json)
    {
        string name = "HutongGames.PlayMaker.Actions." + json["type"];
        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new JsonException("no action " + name);
        var action = (FsmStateAction)Activator.CreateInstance(type);
        action.Reset();   // as PlayMaker's editor adds an action: its defaults, then the file's fields
        foreach (var p in json.Properties().Where(p => p.Name != "type"))
        {
            var field = type.GetField(p.Name) ?? throw new JsonException(type.Name + " has no field " + p.Name);
            field.SetValue(action, Value(field.FieldType, p.Value));
        }
        foreach (var field in type.GetFields().Where(f => f.FieldType == typeof(FsmOwnerDefault) && f.GetValue(action) == null))
            field.SetValue(action, new FsmOwnerDefault());
        return action;
    }

    static object Value(Type type, JToken json)
    {
        if (json is JObject o && o["variable"] != null)
        {
            var v = (NamedVariable)Activator.CreateInstance(type == typeof(FsmOwnerDefault) ? typeof(FsmGameObject) : type);
            v.Name = (string)o["variable"]; v.UseVariable = true;
            return type == typeof(FsmOwnerDefault) ? new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = (FsmGameObject)v } : v;
        }
        if (typeof(NamedVariable).IsAssignableFrom(type))
        {
            var value = Activator.CreateInstance(type);
            var v = type.GetProperty("Value");
            v.SetValue(value, json.ToObject(v.PropertyType));
            return value;
        }
        if (type == typeof(FsmEvent)) return new FsmEvent((string)json);
        if (type.IsArray)
        {
            var items = json.Select(j => Value(type.GetElementType(), j)).ToList();
            var array = Array.CreateInstance(type.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
            return array;
        }
        return json.ToObject(type);
    }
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

    // As PlayMaker: the FSM becomes an own copy of the template's, started now if this component has started already
    // (else by its Start).
    public void SetFsmTemplate(FsmTemplate template)
    {
        fsmTemplate = template;
        fsm = template != null && template.fsm != null ? template.fsm.Copy() : null;
        if (started) Fsm.Start();
    }

    public static void BroadcastEvent(string fsmEventName)
    {
        foreach (var target in FindObjectsOfType<PlayMakerFSM>()) target.Fsm.ReceiveEvent(fsmEventName);
    }

    // As PlayMaker: a component that uses a template runs an own copy of the template's FSM, under the component's FSM name.
    private void Awake()
    {
        if (fsmTemplate == null || fsmTemplate.fsm == null || Fsm.States.Length > 0) return;
        string name = FsmName;
        fsm = fsmTemplate.fsm.Copy();
        FsmName = name;
    }

    [NonSerialized] private bool started;
    private void Start() { started = true; Fsm.Start(); }
    private void Update() { Fsm.Update(); }
}
