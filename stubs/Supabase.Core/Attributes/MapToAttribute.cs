// Replacement for the Supabase.Core package, which is not served: only the members the library calls.
using System;

namespace Supabase.Core.Attributes;

/// <summary>
/// Names the text an enum member is written as on the wire.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class MapToAttribute : Attribute
{
    public MapToAttribute(string mapping) => Mapping = mapping;

    public string Mapping { get; }
}
