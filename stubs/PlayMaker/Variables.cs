// Stand-in for PlayMaker's FSM variables and action attributes (HutongGames.PlayMaker): plain value holders.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public bool UseVariable { get; set; }
        /// <summary>A variable field left at "None" in the inspector.</summary>
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
        protected NamedVariable() { }
        protected NamedVariable(string name) { Name = name; UseVariable = !string.IsNullOrEmpty(name); }
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; } = "";
        public FsmString() { }
        public FsmString(string name) : base(name) { }
        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public FsmInt() { }
        public FsmInt(string name) : base(name) { }
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public FsmBool() { }
        public FsmBool(string name) : base(name) { }
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }
        public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; }
    }

    public class FsmEvent
    {
        public string Name { get; }
        public FsmEvent(string name) { Name = name; }
        public static FsmEvent Finished { get; } = new FsmEvent("FINISHED");
    }

    /// <summary>The FSM's named variables.</summary>
    public class FsmVariables
    {
        /// <summary>
        /// Holds string variables only, while PlayMaker's FsmVariables also holds int, float, bool,
        /// GameObject and other kinds of variables.
        /// </summary>
        public FsmString[] StringVariables { get; set; } = new FsmString[0];
        public FsmString GetFsmString(string name) => Array.Find(StringVariables, v => v.Name == name);
    }

    public enum UIHint { None, Variable }

    /// <summary>
    /// The category text is dropped here, while PlayMaker's attribute keeps it in its Category
    /// property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute { public ActionCategoryAttribute(string category) { } }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string text) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }
}
