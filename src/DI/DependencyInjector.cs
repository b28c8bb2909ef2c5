using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DI
{
    // Service registry of the game. The start scene registers its services; anything else is found on demand:
    // a UnityEngine.Object type through FindObjectOfType, a plain class with a public parameterless ctor is created.
    public static class DependencyInjector
    {
        private static readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, FieldInfo[]> m_fieldsCache = new Dictionary<Type, FieldInfo[]>();

        public static T Resolve<T>()
        {
            object instance = Resolve(typeof(T));
            return instance == null ? default(T) : (T)instance;
        }

        public static object Resolve(Type type)
        {
            object instance;
            if (TryGetRegistered(type, out instance))
                return instance;

            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(type);
                if (found == null)
                {
                    GameLog.Print(AlertLevel.Warning, "DI", "Resolve: no " + type.Name + " registered or present in the scene");
                    return null;
                }
                m_instances[type] = found;
                return found;
            }

            if (type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
            {
                GameLog.Print(AlertLevel.Error, "DI", "Resolve: " + type.Name + " is not registered and cannot be created");
                return null;
            }

            return Create(type);
        }

        public static void Register<T>(T instance)
        {
            Register(typeof(T), instance);
        }

        public static void Register(Type type, object instance)
        {
            if (instance == null)
            {
                m_instances.Remove(type);
                return;
            }
            m_instances[type] = instance;
        }

        public static void Clear()
        {
            m_instances.Clear();
        }

        // Fills every [Dependency] field of the object's class chain.
        public static void MakeDependenciesInjected(object target)
        {
            if (target == null)
                return;

            foreach (FieldInfo field in GetDependencyFields(target.GetType()))
            {
                field.SetValue(target, Resolve(field.FieldType));
            }
        }

        private static bool TryGetRegistered(Type type, out object instance)
        {
            if (m_instances.TryGetValue(type, out instance))
            {
                if (IsAlive(instance))
                    return true;
                m_instances.Remove(type);
            }

            // A service registered under its own type also answers for its base types and interfaces.
            foreach (KeyValuePair<Type, object> pair in m_instances)
            {
                if (type.IsAssignableFrom(pair.Key) && IsAlive(pair.Value))
                {
                    instance = pair.Value;
                    return true;
                }
            }

            instance = null;
            return false;
        }

        private static bool IsAlive(object instance)
        {
            UnityEngine.Object unityObject = instance as UnityEngine.Object;
            if (ReferenceEquals(unityObject, null))
                return instance != null;
            return unityObject != null;
        }

        // The instance is registered before its constructor runs, so a constructor that resolves its own type
        // (prefs models built by GamePrefs resolve GamePrefs) gets this instance instead of a second one.
        private static object Create(Type type)
        {
            object instance = RuntimeHelpers.GetUninitializedObject(type);
            m_instances[type] = instance;
            try
            {
                type.GetConstructor(Type.EmptyTypes).Invoke(instance, null);
            }
            catch (TargetInvocationException e)
            {
                m_instances.Remove(type);
                GameLog.Print(AlertLevel.Error, "DI", "Resolve: creating " + type.Name + " failed: " + e.InnerException);
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
            return instance;
        }

        private static FieldInfo[] GetDependencyFields(Type type)
        {
            return GetFields(type, m_fieldsCache, f => f.IsDefined(typeof(DependencyAttribute), true));
        }

        // The instance fields of a type and its base types that match, looked up once per type into the cache.
        public static FieldInfo[] GetFields(Type type, Dictionary<Type, FieldInfo[]> cache, Predicate<FieldInfo> match)
        {
            FieldInfo[] fields;
            if (cache.TryGetValue(type, out fields))
                return fields;

            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (match(field))
                        list.Add(field);
                }
            }
            fields = list.ToArray();
            cache[type] = fields;
            return fields;
        }
    }
}
