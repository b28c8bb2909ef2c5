using System;
using System.Collections.Generic;
using System.Reflection;

public static class ReflectionExtensions
{
    private static readonly Dictionary<(Type, BindingFlags), MethodInfo[]> s_methods = new Dictionary<(Type, BindingFlags), MethodInfo[]>();

    // Methods of the type, cached. With NonPublic it also returns the private methods declared by base classes
    // (Type.GetMethods leaves those out); each virtual method appears once, as its most derived override.
    public static MethodInfo[] GetCachedMethods(this Type type, BindingFlags flags)
    {
        var key = (type, flags);
        MethodInfo[] methods;
        if (s_methods.TryGetValue(key, out methods))
            return methods;

        List<MethodInfo> list = new List<MethodInfo>(type.GetMethods(flags));
        if ((flags & BindingFlags.NonPublic) != 0 && (flags & BindingFlags.Instance) != 0 && (flags & BindingFlags.DeclaredOnly) == 0)
        {
            for (Type t = type.BaseType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsPrivate)
                        list.Add(m);
                }
            }
        }

        methods = list.ToArray();
        s_methods[key] = methods;
        return methods;
    }
}
