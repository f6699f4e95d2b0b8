// Stand-in for the engine's Android Java bridge (UnityEngine.AndroidJavaObject/AndroidJavaClass): no device here, so
// it only records the Java calls made, in order, in AndroidJavaObject.Calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // One line per Java call: "new CLASS(args)", "class CLASS", "CLASS.METHOD(args)", "CLASS.GetStatic FIELD".
        public static readonly List<string> Calls = new List<string>();

        internal readonly string className;

        public AndroidJavaObject(string className)
        {
            this.className = className;
            Calls.Add("new " + className + "()");
        }

        internal AndroidJavaObject(string className, bool unrecorded)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args) => Call<object>(methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            Calls.Add(className + "." + methodName + Args(args));
            return Result<T>(className + "." + methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args) => Call<T>(methodName, args);

        public T GetStatic<T>(string fieldName)
        {
            Calls.Add(className + ".GetStatic " + fieldName);
            return Result<T>(className + "." + fieldName);
        }

        public void Dispose()
        {
        }

        // A Java object result is a fresh object named after where it came from; other results are default.
        private static T Result<T>(string origin)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
            {
                return (T)(object)new AndroidJavaObject(origin, true);
            }
            return default(T);
        }

        private static string Args(object[] args)
        {
            return "(" + string.Join(", ", (args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.className : a?.ToString() ?? "null")) + ")";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
            Calls.Add("class " + className);
        }
    }
}
