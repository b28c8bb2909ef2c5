// Stand-in for Unity engine: fills serialized fields of new components the way a prefab would hold them (see CONVENTIONS.md "Prefab rule").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class PrefabFiller
    {
        private const int MaxDepth = 4;
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<Type> s_stack = new List<Type>();
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        public static readonly Assembly StubsAssembly = typeof(Object).Assembly;

        // Default: UI widgets and the UI plumbing a screen prefab always carries.
        public static bool DefaultFilter(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(CanvasGroup) || type == typeof(Canvas) || type == typeof(Animator)) return true;
            if (typeof(UnityEngine.EventSystems.EventSystem).IsAssignableFrom(type)) return false;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.Assembly != StubsAssembly) continue;
                string ns = t.Namespace ?? "";
                if (ns == "UnityEngine.UI" || ns == "TMPro" || ns == "UnityEngine.EventSystems") return true;
            }
            return false;
        }

        // A concrete type standing for an abstract one asked by a field or [RequireComponent].
        public static Type ConcreteFor(Type type)
        {
            if (!type.IsAbstract) return type;
            if (type == typeof(UnityEngine.UI.Graphic) || type == typeof(UnityEngine.UI.MaskableGraphic)) return typeof(UnityEngine.UI.Image);
            if (type == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            if (type == typeof(Collider)) return typeof(BoxCollider);
            if (type == typeof(Renderer)) return typeof(MeshRenderer);
            return null;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        // Serialized fields declared by game types (not by the engine stand-in itself).
        public static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t.Assembly != StubsAssembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (IsSerialized(f)) list.Add(f);
                }
            }
            result = list.ToArray();
            s_fields[type] = result;
            return result;
        }

        public static void Fill(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (type.Assembly == StubsAssembly) return;
            bool allowChildren = s_stack.Count < MaxDepth && !s_stack.Contains(type);
            s_stack.Add(type);
            try
            {
                FillFields(mb, mb.gameObject, allowChildren, 0);
            }
            finally
            {
                s_stack.RemoveAt(s_stack.Count - 1);
            }
        }

        // ScriptableObjects and plain data: strings, collections and nested classes only.
        public static void FillPlainObject(object target, int depth)
        {
            if (target.GetType().Assembly == StubsAssembly) return;
            FillFields(target, null, false, depth);
        }

        private static void FillFields(object target, GameObject owner, bool allowChildren, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                Type ft = f.FieldType;
                if (value != null)
                {
                    if (depth < MaxDepth && IsPlainSerializable(ft) && !ft.IsValueType) FillFields(value, owner, allowChildren, depth + 1);
                    continue;
                }
                object made = Make(ft, f.Name, owner, allowChildren, depth);
                if (made != null) f.SetValue(target, made);
            }
        }

        private static object Make(Type ft, string fieldName, GameObject owner, bool allowChildren, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(GameObject))
            {
                return allowChildren && owner != null ? CreateChild(owner, fieldName, false).gameObject : null;
            }
            object art = Placeholders.For(ft, fieldName);
            if (art != null) return art;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (!allowChildren || owner == null || !Engine.prefabFieldFilter(ft)) return null;
                Type concrete = ConcreteFor(ft);
                if (concrete == null) return null;
                Transform child = CreateChild(owner, fieldName, concrete == typeof(RectTransform));
                if (concrete == typeof(Transform) || concrete == typeof(RectTransform)) return child;
                return child.gameObject.AddComponent(concrete);
            }
            if (depth < MaxDepth && IsPlainSerializable(ft) && !ft.IsValueType)
            {
                object instance;
                try
                {
                    instance = Activator.CreateInstance(ft, true);
                }
                catch (Exception)
                {
                    return null;
                }
                FillFields(instance, owner, allowChildren, depth + 1);
                return instance;
            }
            return null;
        }

        public static bool IsPlainSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsInterface || t.IsAbstract) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.")) return false;
            if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return false;
            return true;
        }

        private static Transform CreateChild(GameObject owner, string name, bool forceRect)
        {
            bool rect = forceRect || owner.transform is RectTransform;
            GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child.transform;
        }
    }

    // Blank art objects standing for the assets a prefab would reference.
    internal static class Placeholders
    {
        public static object For(Type type, string name)
        {
            if (type == typeof(Sprite))
            {
                Texture2D tex = new Texture2D(4, 4);
                tex.name = name;
                Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D tex = new Texture2D(4, 4);
                tex.name = name;
                return tex;
            }
            if (type == typeof(UnityEngine.U2D.SpriteAtlas))
            {
                UnityEngine.U2D.SpriteAtlas atlas = new UnityEngine.U2D.SpriteAtlas();
                atlas.name = name;
                return atlas;
            }
            if (type == typeof(Material))
            {
                Material m = new Material(Shader.Find("UI/Default"));
                m.name = name;
                return m;
            }
            return null;
        }
    }
}
