// Stand-in for UnityEngine's AndroidJavaObject / AndroidJavaClass (Unity does not run here): a Java
// class is its C# stand-in whose full name equals the Java class name (nested classes: '$' -> '+'),
// found in the loaded assemblies (stubs/Java). Calls go by reflection on public methods by name and
// argument count; a Java object returned or read as AndroidJavaObject wraps the C# object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>();
        readonly Type _class;
        readonly object _object;

        internal AndroidJavaObject(Type cls, object obj) { _class = cls; _object = obj; }

        public void Call(string methodName, params object[] args) => Run(false, methodName, args);
        public void CallStatic(string methodName, params object[] args) => Run(true, methodName, args);
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Wrap<ReturnType>(Run(true, methodName, args));
        public FieldType GetStatic<FieldType>(string fieldName) => Wrap<FieldType>(StaticField(fieldName));

        /// <summary>
        /// Releases nothing. In Unity, Dispose frees the JNI reference to the Java object, but here
        /// there is only a C# object.
        /// </summary>
        public void Dispose()
        {
        }

        internal static Type FindClass(string className)
        {
            lock (Classes)
            {
                if (Classes.TryGetValue(className, out var t)) return t;
                string name = className.Replace('/', '.').Replace('$', '+');
                t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null)
                    ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
                return Classes[className] = t;
            }
        }

        object Run(bool isStatic, string methodName, object[] args)
        {
            args = Unwrap(args ?? new object[0]);
            var flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            var type = isStatic || _object == null ? _class : _object.GetType();
            // Takes the first public method whose name and argument count match and whose
            // parameters accept the arguments (null fits any reference type), not a method picked
            // by a JNI signature built from the argument types as in Unity.
            var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), args))
                         ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static " : "")
                                                           + "method " + methodName + " with " + args.Length + " arguments in class " + type.FullName);
            return Guard(() => method.Invoke(isStatic ? null : _object, args));
        }

        object StaticField(string name)
        {
            var flags = BindingFlags.Public | BindingFlags.Static;
            var f = _class.GetField(name, flags);
            // Reads a public static property when no field has that name, while Unity's GetStatic
            // reads only Java fields.
            var p = f == null ? _class.GetProperty(name, flags) : null;
            if (f == null && p == null)
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field " + name + " in class " + _class.FullName);
            return f != null ? f.GetValue(null) : p.GetValue(null);
        }

        static bool Fits(ParameterInfo[] ps, object[] args) =>
            ps.Length == args.Length && ps.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok);

        static object[] Unwrap(object[] args) => args.Select(a => a is AndroidJavaObject j ? j._object : a).ToArray();

        static T Wrap<T>(object r)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return r == null ? default : (T)(object)new AndroidJavaObject(r.GetType(), r);
            return r == null ? default : r is T t ? t : (T)Convert.ChangeType(r, typeof(T));
        }

        static object Guard(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e)
            {
                throw new AndroidJavaException(e.InnerException.GetType().FullName + ": " + e.InnerException.Message, e.InnerException);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null) { }
    }
}
