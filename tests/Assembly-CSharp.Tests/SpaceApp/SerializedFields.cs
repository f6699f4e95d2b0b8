using System;
using System.Reflection;

namespace AssemblyCSharp.Tests.Space
{
    /// <summary>Sets a component's serialized field, as a scene does.</summary>
    internal static class SerializedFields
    {
        public static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
