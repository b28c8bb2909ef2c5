// Stand-in for SimpleJSON (the game's object-binding variant): the [JsonIgnore] / [JsonSerialize] markers.
using System;

namespace SimpleJSON
{
    // On a field or property: never written or read. On a class: fields of that type are left out
    // (services that models hold a reference to, not data).
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    // Marks a member that is written and read although it is not a field the binder takes on its own
    // (e.g. a property).
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonSerializeAttribute : Attribute
    {
    }
}
