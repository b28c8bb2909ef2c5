using System;

namespace DI
{
    // Marks a field that DependencyInjector.MakeDependenciesInjected fills from the registry.
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class DependencyAttribute : Attribute
    {
    }
}
