using System;

// Marks a static method void M(T component) as the prefab recipe of component type T (see PrefabRecipes).
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class PrefabRecipeAttribute : Attribute
{
    public readonly Type type;

    public PrefabRecipeAttribute(Type type)
    {
        this.type = type;
    }
}
