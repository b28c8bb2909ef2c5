// Stand-in for Unity engine: Object.Instantiate (deep clone of a GameObject hierarchy, references remapped to the clones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> s_engineFields = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComponent = original as Component;
            if (srcGo == null && srcComponent == null) return CloneAsset(original);
            if (srcGo == null) srcGo = srcComponent.gameObject;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            bool rootActive = srcGo.m_activeSelf;
            GameObject root = CloneStructure(srcGo, null, map, pairs);
            root.m_activeSelf = false;
            root.name = srcGo.name + "(Clone)";

            foreach (KeyValuePair<Component, Component> pair in pairs) CopyFields(pair.Key, pair.Value, map);

            Transform rt = root.transform;
            Transform srcT = srcGo.transform;
            if (position.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent == null || worldPositionStays)
            {
                Vector3 worldPos = srcT.position;
                Quaternion worldRot = srcT.rotation;
                rt.SetParent(parent, false);
                rt.position = worldPos;
                rt.rotation = worldRot;
            }
            else
            {
                rt.SetParent(parent, false);
            }

            root.m_activeSelf = rootActive;
            if (root.activeInHierarchy) Engine.OnHierarchyActivationChanged(root);

            if (srcComponent != null)
            {
                Object mapped;
                return map.TryGetValue(srcComponent, out mapped) ? mapped : null;
            }
            return root;
        }

        private static GameObject CloneStructure(GameObject src, Transform cloneParent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            bool wasAsset = Engine.s_creatingAsset;
            Engine.s_creatingAsset = false;
            GameObject go;
            try
            {
                go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            }
            finally
            {
                Engine.s_creatingAsset = wasAsset;
            }
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_activeSelf = src.m_activeSelf;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
            if (cloneParent != null)
            {
                go.transform.m_parent = cloneParent;
                cloneParent.m_children.Add(go.transform);
            }
            foreach (Component c in src.m_components)
            {
                if (c.m_destroyed || c is Transform) continue;
                Component copy = Engine.CreateBare(go, c.GetType());
                if (copy == null) continue;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.m_children)
            {
                CloneStructure(child.m_gameObject, go.transform, map, pairs);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            Behaviour sb = src as Behaviour;
            if (sb != null) ((Behaviour)dst).m_enabled = sb.m_enabled;
            // Engine components: all of their state. Game scripts: serialized fields only (Unity semantics).
            foreach (FieldInfo f in EngineFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, true));
            }
            foreach (FieldInfo f in PrefabFiller.SerializedFields(src.GetType()))
            {
                if (UnitySerializes(f.FieldType))
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, false));
            }
        }

        // A public field of a type Unity does not serialize (a plain class without [Serializable], a delegate, an
        // interface) is not copied: the clone keeps the value its own field initializer gave it.
        private static bool UnitySerializes(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t))
                return true;
            return PrefabFiller.IsPlainSerializable(t);
        }

        private static FieldInfo[] EngineFields(Type type)
        {
            FieldInfo[] result;
            if (s_engineFields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly != PrefabFiller.StubsAssembly) continue;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (t == typeof(Transform) && (f.Name == "m_parent")) continue;
                    list.Add(f);
                }
            }
            result = list.ToArray();
            s_engineFields[type] = result;
            return result;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool engine)
        {
            if (value == null) return null;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType && !HasObjectFields(t)) return value;
            if (value is UnityEngine.Events.UnityEventBase)
            {
                // runtime listeners are not copied by Instantiate
                return Activator.CreateInstance(t, true);
            }
            if (depth > 6) return value;
            if (value is Array)
            {
                Array src = (Array)value;
                if (src.Rank != 1) return value;
                Array copy = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) copy.SetValue(CopyValue(src.GetValue(i), map, depth + 1, engine), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in src) copy.Add(CopyValue(item, map, depth + 1, engine));
                return copy;
            }
            if (PrefabFiller.IsPlainSerializable(t) || (engine && t.Assembly == PrefabFiller.StubsAssembly && !(value is Delegate)))
            {
                object copy = t.IsValueType ? value : MemberwiseCopy(value);
                foreach (FieldInfo f in AllFields(t))
                {
                    if (f.IsInitOnly && !t.IsValueType) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1, engine));
                }
                return copy;
            }
            return value;
        }

        private static bool HasObjectFields(Type t)
        {
            foreach (FieldInfo f in AllFields(t))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType) return true;
                if (!ft.IsPrimitive && !ft.IsEnum && ft != t && HasObjectFields(ft)) return true;
            }
            return false;
        }

        private static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
            {
                foreach (FieldInfo f in x.GetFields(Flags))
                {
                    if (!f.IsStatic) yield return f;
                }
            }
        }

        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object MemberwiseCopy(object value) { return s_memberwiseClone.Invoke(value, null); }

        private static Object CloneAsset(Object original)
        {
            Material material = original as Material;
            if (material != null)
            {
                Material copy = new Material(material);
                copy.name = material.name + "(Clone)";
                return copy;
            }
            Texture2D texture = original as Texture2D;
            if (texture != null)
            {
                Texture2D copy = (Texture2D)texture.ShallowCopy();
                copy.CopyPixelsFrom(texture);
                copy.name = texture.name + "(Clone)";
                return copy;
            }
            Object clone = original.ShallowCopy();
            clone.m_destroyed = false;
            clone.name = original.name + "(Clone)";
            ScriptableObject so = clone as ScriptableObject;
            if (so != null)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
                foreach (FieldInfo f in PrefabFiller.SerializedFields(so.GetType()))
                {
                    f.SetValue(so, CopyValue(f.GetValue(original), map, 0, false));
                }
            }
            return clone;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(Object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }
}
