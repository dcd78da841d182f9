// Stand-in for PlayMaker's action attributes (editor metadata only; nothing reads them here).
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Only GameObject is defined here, while PlayMaker's ActionCategory lists many more
    /// categories.
    /// </summary>
    public enum ActionCategory { GameObject }

    public enum UIHint { None, Variable, Layer, FsmInt }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }
        public string Text { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { Hint = hint; }
        public UIHint Hint { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        /// <summary>
        /// Takes one type here, while PlayMaker's attribute also takes further component types
        /// (Type1, Type2).
        /// </summary>
        public CheckForComponentAttribute(Type type) { Type0 = type; }
        public Type Type0 { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HasFloatSliderAttribute : Attribute
    {
        public HasFloatSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public float MinValue { get; }
        public float MaxValue { get; }
    }
}
