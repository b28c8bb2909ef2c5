// Stand-in for Unity engine: script messages (Awake, Update, OnTriggerEnter...) found by reflection, cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo> s_any = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_parameterless = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<string, Type> s_typesByName = new Dictionary<string, Type>();

        // Most derived method of that name taking zero or one parameter.
        public static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            MethodInfo found;
            if (s_any.TryGetValue(key, out found)) return found;
            found = Lookup(type, name, false);
            s_any[key] = found;
            return found;
        }

        // Lifecycle messages (Awake, Start, Update...) must take no parameter, as in Unity.
        public static MethodInfo FindParameterless(Type type, string name)
        {
            var key = (type, name);
            MethodInfo found;
            if (s_parameterless.TryGetValue(key, out found)) return found;
            found = Lookup(type, name, true);
            s_parameterless[key] = found;
            return found;
        }

        private static MethodInfo Lookup(Type type, string name, bool parameterless)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    int count = m.GetParameters().Length;
                    if (parameterless ? count == 0 : count <= 1) return m;
                }
            }
            return null;
        }

        // Calls a lifecycle message; exceptions are logged and swallowed like Unity does.
        public static void Invoke(object target, string name)
        {
            MethodInfo m = FindParameterless(target.GetType(), name);
            if (m != null) Call(target, m, null);
        }

        public static void Call(object target, MethodInfo m, object arg)
        {
            object result;
            try
            {
                object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e, target as Object);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null) mb.StartCoroutine(routine);
        }

        // Sends a message with an optional argument to one object; true when a receiver existed.
        public static bool SendTo(object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return false;
            Call(target, m, arg);
            return true;
        }

        public static bool SendToGameObject(GameObject go, string name, object arg)
        {
            if (go == null) return false;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                received |= SendTo(mb, name, arg);
            }
            return received;
        }

        public static void SendToHierarchy(GameObject go, string name)
        {
            SendToGameObject(go, name, null);
            foreach (Transform child in go.m_transform.m_children.ToArray()) SendToHierarchy(child.m_gameObject, name);
        }

        // The types of a loaded assembly that could be loaded (null entries where one could not).
        public static Type[] TypesOf(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }

        // Finds a loaded type by simple or full name deriving from baseType.
        public static Type FindTypeByName(string name, Type baseType)
        {
            string key = baseType.FullName + "|" + name;
            Type found;
            if (s_typesByName.TryGetValue(key, out found)) return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in TypesOf(asm))
                {
                    if (t == null || t.IsAbstract || t.IsGenericTypeDefinition || !baseType.IsAssignableFrom(t)) continue;
                    if (t.Name == name || t.FullName == name)
                    {
                        found = t;
                        break;
                    }
                }
                if (found != null) break;
            }
            if (found != null) s_typesByName[key] = found;
            return found;
        }
    }
}
