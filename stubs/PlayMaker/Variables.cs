// Stand-in for PlayMaker's FSM variables (NamedVariable, Fsm* values, FsmVariables): plain named values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public abstract class NamedVariable
    {
        protected NamedVariable() { }
        protected NamedVariable(string name) { Name = name; }
        public string Name { get; set; } = "";
        public bool UseVariable { get; set; }
        // As in PlayMaker: "None" means a variable slot left unset.
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
        internal NamedVariable Copy() => (NamedVariable)MemberwiseClone();
    }

    [Serializable]
    public class FsmGameObject : NamedVariable
    {
        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }
        public GameObject Value { get; set; }
    }

    [Serializable]
    public class FsmFloat : NamedVariable
    {
        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }
        public float Value { get; set; }
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        public FsmBool() { }
        public FsmBool(string name) : base(name) { }
        public bool Value { get; set; }
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        public FsmInt() { }
        public FsmInt(string name) : base(name) { }
        public int Value { get; set; }
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        public FsmString() { }
        public FsmString(string name) : base(name) { }
        public string Value { get; set; } = "";
        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    [Serializable]
    public class FsmVector2 : NamedVariable
    {
        public FsmVector2() { }
        public FsmVector2(string name) : base(name) { }
        public Vector2 Value { get; set; }
        public static implicit operator FsmVector2(Vector2 value) => new FsmVector2 { Value = value };
    }

    [Serializable]
    public class FsmVector3 : NamedVariable
    {
        public FsmVector3() { }
        public FsmVector3(string name) : base(name) { }
        public Vector3 Value { get; set; }
        public static implicit operator FsmVector3(Vector3 value) => new FsmVector3 { Value = value };
    }

    [Serializable]
    public class FsmColor : NamedVariable
    {
        public FsmColor() { }
        public FsmColor(string name) : base(name) { }
        public Color Value { get; set; }
        public static implicit operator FsmColor(Color value) => new FsmColor { Value = value };
    }

    [Serializable]
    public class FsmObject : NamedVariable
    {
        public FsmObject() { }
        public FsmObject(string name) : base(name) { }
        public UnityEngine.Object Value { get; set; }
    }

    [Serializable]
    public class FsmTexture : FsmObject
    {
        public FsmTexture() { }
        public FsmTexture(string name) : base(name) { }
        public new Texture Value { get => base.Value as Texture; set => base.Value = value; }
    }

    // Per-FSM store of named variables; a lookup creates the variable on first use and returns it ever after.
    [Serializable]
    public class FsmVariables
    {
        private List<NamedVariable> variables = new List<NamedVariable>();

        private T Get<T>(string name) where T : NamedVariable, new()
        {
            var found = variables.FirstOrDefault(v => v.GetType() == typeof(T) && v.Name == name);
            if (found == null) variables.Add(found = new T { Name = name });
            return (T)found;
        }

        public FsmGameObject GetFsmGameObject(string name) => Get<FsmGameObject>(name);
        public FsmFloat GetFsmFloat(string name) => Get<FsmFloat>(name);
        public FsmInt GetFsmInt(string name) => Get<FsmInt>(name);
        public FsmTexture GetFsmTexture(string name) => Get<FsmTexture>(name);
        public FsmBool GetFsmBool(string name) => Get<FsmBool>(name);
        public FsmString GetFsmString(string name) => Get<FsmString>(name);
        // The FSM's variable that a slot names (made from the slot, with its value, on first use); other slots as they are.
        internal NamedVariable Bind(NamedVariable slot)
        {
            if (slot == null || !slot.UseVariable || string.IsNullOrEmpty(slot.Name)) return slot;
            var found = variables.FirstOrDefault(v => v.GetType() == slot.GetType() && v.Name == slot.Name);
            if (found == null) variables.Add(found = slot.Copy());
            found.UseVariable = true;
            return found;
        }

        internal FsmVariables Copy() => new FsmVariables { variables = variables.Select(v => v.Copy()).ToList() };

        public FsmGameObject[] GameObjectVariables => variables.OfType<FsmGameObject>().ToArray();
    }
}
