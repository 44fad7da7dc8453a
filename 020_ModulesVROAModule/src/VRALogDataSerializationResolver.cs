using System;

using Common.Data.VROA;

/// <summary>
/// Resolves the types for serialization.
/// </summary>
public static class VRALogDataSerializationResolver
{
    /// <summary>
    /// Resolves the specified type name.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    /// <returns>The type that matches the name.</returns>
    public static Type Resolve(string typeName)
    {
        // Any name that merely contains the text, including assembly-qualified or namespaced
        // forms, maps to VRALogData; other names give null.
        if (typeName.Contains("VRALogData"))
            return typeof(VRALogData);

        return null;
    }
}
