// Replacement for the Supabase.Core package, which is not served: only the members the library calls.
using System;
using System.Reflection;
using Supabase.Core.Attributes;

namespace Supabase.Core;

public static class Helpers
{
    /// <summary>
    /// The <see cref="MapToAttribute"/> on the enum member's declaration; a member without one throws.
    /// </summary>
    public static MapToAttribute GetMappedToAttr(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<MapToAttribute>()
        ?? throw new ArgumentException($"{value.GetType().Name}.{value} has no MapTo attribute.", nameof(value));
}
