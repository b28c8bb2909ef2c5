using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// What a prefab holds beyond the engine's rule for serialized fields: child objects its scripts find with
// GetComponentInChildren, references to other prefabs, values set in the editor. A recipe is a static method
// marked [PrefabRecipe(typeof(T))] taking the new component; Apply runs the recipes of the component's type and its
// base types (base first) on a freshly made component, before it wakes. Several areas may each add their part of one
// prefab (the main menu's pages): a type's recipes run in the order of their classes' names.
public static class PrefabRecipes
{
    private const BindingFlags StaticMethods = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static Dictionary<Type, List<MethodInfo>> s_recipes;

    public static void Apply(Component component)
    {
        if (component == null)
            return;
        if (s_recipes == null)
            s_recipes = FindRecipes();

        List<Type> chain = new List<Type>();
        for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            chain.Insert(0, t);
        foreach (Type t in chain)
        {
            List<MethodInfo> recipes;
            if (s_recipes.TryGetValue(t, out recipes))
            {
                foreach (MethodInfo recipe in recipes)
                    recipe.Invoke(null, new object[] { component });
            }
        }
    }

    // A child object holding T (a RectTransform child under a UI object), with its own recipes applied.
    public static T AddChild<T>(Component parent, string name) where T : Component
    {
        GameObject child = parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        T component = child.AddComponent<T>();
        Apply(component);
        return component;
    }

    // Sets a serialized field (private ones too) the way a prefab holds its value.
    public static void SetField(object target, string field, object value)
    {
        FieldInfo f = FindField(target, field);
        if (f != null)
            f.SetValue(target, value);
        else
            Debug.LogError("PrefabRecipes: no field " + field + " in " + target.GetType().Name);
    }

    public static object GetField(object target, string field)
    {
        FieldInfo f = FindField(target, field);
        return f != null ? f.GetValue(target) : null;
    }

    // The instance field of that name declared by the target's type or its nearest base type that has one.
    private static FieldInfo FindField(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, InstanceFields);
            if (f != null)
                return f;
        }
        return null;
    }

    private static Dictionary<Type, List<MethodInfo>> FindRecipes()
    {
        Dictionary<Type, List<MethodInfo>> recipes = new Dictionary<Type, List<MethodInfo>>();
        Type[] types = typeof(PrefabRecipes).Assembly.GetTypes();
        Array.Sort(types, (a, b) => string.CompareOrdinal(a.FullName, b.FullName));
        foreach (Type type in types)
        {
            foreach (MethodInfo method in type.GetMethods(StaticMethods))
            {
                PrefabRecipeAttribute attribute = method.GetCustomAttribute<PrefabRecipeAttribute>();
                if (attribute == null || attribute.type == null)
                    continue;
                List<MethodInfo> list;
                if (!recipes.TryGetValue(attribute.type, out list))
                    recipes[attribute.type] = list = new List<MethodInfo>();
                list.Add(method);
            }
        }
        return recipes;
    }
}
