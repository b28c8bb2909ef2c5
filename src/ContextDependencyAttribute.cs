using System;

// A context field filled from the DI registry each time its ContextOwner shows the context (scene-scoped services
// such as GarageCar3dViewContext, which exist only while their scene is loaded).
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class ContextDependencyAttribute : Attribute
{
}
