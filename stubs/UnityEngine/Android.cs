// Stand-in for the Unity engine's Android Java bridge: a Java class name resolves to the C# class of
// the same full name in a loaded assembly (stubs/Plugins holds them); calls go by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Java
    {
        static readonly List<object> handles = new List<object> { null };

        internal static IntPtr Handle(object o)
        {
            lock (handles) { handles.Add(o); return (IntPtr)(handles.Count - 1); }
        }

        internal static object Get(IntPtr handle)
        {
            lock (handles) return handles[(int)handle];
        }

        /// <summary>
        /// A missing class throws a plain Exception carrying the Java message, where Unity throws
        /// AndroidJavaException.
        /// </summary>
        internal static Type Class(string name) => Types.Find(name) ?? throw new Exception("java.lang.ClassNotFoundException: " + name);

        internal static object Unwrap(object a) => a is AndroidJavaObject o ? o.obj : a;

        internal static object Invoke(Type type, object target, string method, object[] args) =>
            type.InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance),
                null, target, args.Select(Unwrap).ToArray());

        internal static T Wrap<T>(object r) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)(r == null ? null : new AndroidJavaObject(r)) : (T)r;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal object obj;
        internal Type type;

        internal AndroidJavaObject(object o) { obj = o; type = o.GetType(); }
        internal AndroidJavaObject(Type t) { type = t; }

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Java.Class(className);
            obj = Activator.CreateInstance(type, args.Select(Java.Unwrap).ToArray());
        }

        public void Call(string methodName, params object[] args) => Java.Invoke(type, obj, methodName, args);
        public T Call<T>(string methodName, params object[] args) => Java.Wrap<T>(Java.Invoke(type, obj, methodName, args));
        public void CallStatic(string methodName, params object[] args) => Java.Invoke(type, null, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Java.Wrap<T>(Java.Invoke(type, null, methodName, args));

        public T GetStatic<T>(string fieldName) =>
            Java.Wrap<T>(type.InvokeMember(fieldName, BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static, null, null, null));

        public IntPtr GetRawObject() => Java.Handle(obj);
        public IntPtr GetRawClass() => Java.Handle(type);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Java.Class(className)) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var r = GetType().InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, this, args);
            return r == null ? null : new AndroidJavaObject(r);
        }
    }

    public struct jvalue
    {
        public IntPtr l;
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// The signature is ignored: the ID is only a handle to the name, and the overload is
        /// picked by reflection at call time.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => Java.Handle(methodName);
        public static jvalue[] CreateJNIArgArray(object[] args) => args.Select(a => new jvalue { l = Java.Handle(Java.Unwrap(a)) }).ToArray();
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var target = Java.Get(obj);
            return Java.Handle(Java.Invoke(target.GetType(), target, (string)Java.Get(methodID), args.Select(a => Java.Get(a.l)).ToArray()));
        }
    }
}
