using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Common.SuiteTools
{
    /// <summary>
    /// Binds only the type names that the suite's own files carry: types of the suite's assemblies, which bear
    /// no strong name (unlike the framework's and the packages'), and the framework's simple values and the
    /// generic collections of them. Any other type named in the text is refused instead of created.
    /// </summary>
    public class JsonSuiteTypesBinder : DefaultSerializationBinder
    {
        public static readonly JsonSuiteTypesBinder Instance = new JsonSuiteTypesBinder();

        private static readonly HashSet<Type> s_frameworkTypes = new HashSet<Type>
        {
            typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>),
            typeof(List<>), typeof(Dictionary<,>), typeof(ObservableCollection<>),
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsSuiteType(type))
                throw new JsonSerializationException("Type " + typeName + ", " + assemblyName + " is not one the suite writes.");
            return type;
        }

        private static bool IsSuiteType(Type type)
        {
            if (type.IsArray)
                return IsSuiteType(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsSuiteType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsSuiteType);
            return type.IsPrimitive || type.IsEnum || s_frameworkTypes.Contains(type)
                || (type.Assembly.GetName().GetPublicKeyToken()?.Length ?? 0) == 0;
        }
    }
}
