// Stand-in for the Unity engine: AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy. There is no Java VM
// here: calls reach nothing, Call/Call<T>/Get<T>/GetStatic<T> do nothing and answer default(T) (null objects).
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string m_className;
        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default(T);
        public T Get<T>(string fieldName) => default(T);
        public T GetStatic<T>(string fieldName) => default(T);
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
