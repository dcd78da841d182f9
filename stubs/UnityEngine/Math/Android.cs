// Stand-in for the Unity engine: AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy. There is no Java VM here.
// The one Java object within reach is the device's activity: AndroidJavaClass("com.unity3d.player.UnityPlayer")
// .GetStatic("currentActivity") answers UnityEngine.StandIn.AndroidActivity.Current (stubs/SDKs/AndroidActivity.cs),
// and the Java objects that it hands out (UnityEngine.StandIn.JavaObject) answer plain values. Any other call reaches
// nothing and answers default(T) (null objects). A proxy (AndroidJavaProxy) is called by Java through Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string m_className;
        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        internal virtual object Answer(string methodName, object[] args) => null;
        internal virtual object FieldValue(string fieldName) => null;

        public void Call(string methodName, params object[] args) => Answer(methodName, args);
        public T Call<T>(string methodName, params object[] args) => As<T>(Answer(methodName, args));
        public T Get<T>(string fieldName) => As<T>(FieldValue(fieldName));
        public T GetStatic<T>(string fieldName)
            => As<T>(m_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? StandIn.AndroidActivity.Current : null);

        static T As<T>(object value) => value is T t ? t : default(T);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }

        public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs) => null;
    }
}

namespace UnityEngine.StandIn
{
    // A Java object of the stand-in device: its methods and fields answer plain C# values.
    public class JavaObject : AndroidJavaObject
    {
        readonly Dictionary<string, Func<object[], object>> m_methods = new Dictionary<string, Func<object[], object>>();
        readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

        public JavaObject(string className) : base(className) { }

        public JavaObject Method(string name, Func<object[], object> answer) { m_methods[name] = answer; return this; }
        public JavaObject Field(string name, object value) { m_fields[name] = value; return this; }

        internal override object Answer(string methodName, object[] args) => m_methods.TryGetValue(methodName, out var m) ? m(args) : null;
        internal override object FieldValue(string fieldName) => m_fields.TryGetValue(fieldName, out var v) ? v : null;

        public static JavaObject String(string value) => new JavaObject("java.lang.String").Method("toString", _ => value);
    }
}
