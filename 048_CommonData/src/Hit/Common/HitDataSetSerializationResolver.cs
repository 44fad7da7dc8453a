/*
 * Maps serialized type names to HIT types when stored data is read. Any name containing the
 * generic HitDataSet`1 resolves to the non-generic HitDataSet. A fixed map redirects the
 * AttackReleasePoint array name from the Tests namespace to the Interfaces.Core.Hit type.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces;
using Common.Interfaces.Core.Hit;

namespace Common.Data.Hit.Common
{
    public static class HitDataSetSerializationResolver
    {
        public static Type Resolve(string typeName)
        {
            // Returns null for any other name.
            return typeName.Contains("HitDataSet`1") ? typeof(HitDataSet) : null;
        }

        public static IDictionary<string, Type> GetResolvers(string typeName)
        {
            var typeResolverMap = new Dictionary<string, Type>
            {
                { "Common.Interfaces.Core.Hit.Tests.AttackReleasePoint[], Interfaces", typeof(Interfaces.Core.Hit.AttackReleasePoint[]) },
            };

            return typeResolverMap;
        }
    }
}
