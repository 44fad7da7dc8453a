/*
 * A Newtonsoft binder that maps type names from JSON to the types used now. BindToType first tries
 * Type.GetType, then a static name map, and then three lookups for a
 * "<Class>SerializationResolver" type. If none of these succeeds, it falls back to the default
 * binder. The map is shared by all instances. It is filled by Register and by results from
 * resolvers, so a name resolved once is found directly next time.
 */
#region Using

using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;

#endregion

namespace Common.Data.Helpers
{
  /// <summary>
  /// Custom serialization binder to convert between types
  /// </summary>
  public class CompatibilitySerializationBinder : DefaultSerializationBinder
  {
    private static readonly Dictionary<string, Type> m_types = new Dictionary<string, Type>();

    /// <summary>
    /// Registers a type to replace another type
    /// </summary>
    /// <param name="oldType">The original type to be replaced</param>
    /// <param name="type">The new type</param>
    public static void Register(Type oldType, Type type)
    {
      // The key uses the same "type, assembly" form that MakeName builds in BindToType.
      m_types[MakeName(oldType.Assembly.GetName().Name, oldType.ToString())] = type;
    }
    public static void Register(string fullJsonType, Type type)
    {
      m_types[fullJsonType] = type;
    }
    public static void Register(string jsonAssemblyName, string jsonType, Type type)
    {
      m_types[MakeName(jsonAssemblyName, jsonType)] = type;
    }
    private const string ResolverSuffix = "SerializationResolver";
    private static string MakeName(string assemblyName, string typeName)
    {
      // Example: MakeName("Lib", "A.B") gives "A.B, Lib".
      return typeName + ", " + assemblyName;
    }

    private string GetClassName(string typeName, bool onlyName = false)
    {
      // Cuts off generic and assembly suffixes. Example: "N.Outer+Inner`1[[...]]" becomes
      // "N.Outer+Inner", and with onlyName set it becomes "Inner".
      int i = typeName.IndexOfAny(new[] { ',', '`', '[' });
      if (i >= 0)
      {
        typeName = typeName.Substring(0, i);
      }
      if (onlyName)
      {
        i = typeName.LastIndexOfAny(new[] { '.', '+' });
        if (i >= 0)
        {
          typeName = typeName.Substring(i + 1);
        }
      }
      return typeName;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      string fullTypeName = MakeName(assemblyName, typeName);
      Type type = Type.GetType(fullTypeName);
      if (type != null)
      {
        return type;
      }
      if (m_types.TryGetValue(fullTypeName, out type))
      {
        return type;
      }

      // Check if there is a resolver from the AssemblyQualifiedClassName in the JSON file 
      type = TryResolver(MakeName(assemblyName, GetClassName(typeName) + ResolverSuffix), fullTypeName);
      if(type != null)
      {
        return type;
      }

      // Check if there is a resolver from the class name without namespace in the assembly of the JSON file 
      type = TryResolver(MakeName(assemblyName, GetClassName(typeName, true) + ResolverSuffix), fullTypeName);
      if (type != null)
      {
        return type;
      }
      // Without an assembly name, Type.GetType searches only the calling assembly and mscorlib.
      type=TryResolver(GetClassName(typeName, true) + ResolverSuffix, fullTypeName);
      if (type != null)
      {
        return type;
      }

      return base.BindToType(assemblyName, typeName);
    }

    private Type TryResolver(string fullClassName, string fullTypeName)
    {
      Type resolverType = Type.GetType(fullClassName);
      if (resolverType == null)
      {
        return null;
      }
      // The resolver is called by reflection with a null target, so Resolve must be a static
      // method that takes the full type name.
      Type type = resolverType.GetMethod("Resolve")?.Invoke(null, new object[] { fullTypeName }) as Type;
      if (type != null)
      {
        m_types[fullTypeName] = type;
      }
      // Every pair from GetResolvers is added to the map. If Resolve returned null, the dictionary
      // must contain fullTypeName, or the indexer throws KeyNotFoundException.
      if (resolverType.GetMethod("GetResolvers")?.Invoke(null, new object[] { fullTypeName }) is IDictionary<string, Type> resolvers)
      {
        foreach (KeyValuePair<string, Type> pair in resolvers)
        {
          m_types[pair.Key] = pair.Value;
        }
        if (type == null)
        {
          type = m_types[fullTypeName];
        }
      }

      return type;
    }

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
      base.BindToName(serializedType, out assemblyName, out typeName);
    }
  }
}
