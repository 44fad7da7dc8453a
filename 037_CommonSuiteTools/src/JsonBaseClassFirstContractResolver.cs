using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Common.SuiteTools
{
    /// <summary>
    /// Orders the serialized properties so that those declared in base classes come before those of derived classes.
    /// </summary>
    public class JsonBaseClassFirstContractResolver : DefaultContractResolver
    {
        public static readonly JsonBaseClassFirstContractResolver Instance = new JsonBaseClassFirstContractResolver();

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).OrderBy(p => Depth(p.DeclaringType)).ToList();
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (var t = type?.BaseType; t != null; t = t.BaseType)
                depth++;
            return depth;
        }
    }
}
