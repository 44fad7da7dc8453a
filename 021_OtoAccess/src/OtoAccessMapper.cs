/*
 * Maps module identities to the GUIDs stored in the database and converts ear-side values to and
 * from the database integer codes. ModuleMap is searched in both directions: by key for the GUID,
 * and by value for the ModuleId. Anything without a match falls back to default(ModuleId), null,
 * or the ear-side code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using SELDAVEX.Common.DatabaseInterface;

namespace OtoAccess
{
    internal static class OtoAccessMapper
    {
        /// <summary>
        /// Set as ApplicationId on each journal session that OtoAccessJournal creates.
        /// </summary>
        public static readonly Guid ApplicationGuid = Guid.Parse("8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA");

        // legacy GUIDS are not recyclable!
        public static readonly Dictionary<ModuleId, Guid> ModuleMap = new Dictionary<ModuleId, Guid>
        {
            {ModuleId.Aud, KnownModuleGUIDs.Aud},
            {ModuleId.Hit, KnownModuleGUIDs.Hit},
            {ModuleId.Impedance, KnownModuleGUIDs.Imp},
            {ModuleId.Rem, KnownModuleGUIDs.Rem},
            {ModuleId.Vo, KnownModuleGUIDs.Vo},
            {ModuleId.VROA, KnownModuleGUIDs.VRA},
            {ModuleId.VNG, KnownModuleGUIDs.Vng},
            {ModuleId.Tinnitus, KnownModuleGUIDs.Tinnitus}
        };

        /// <summary>
        /// This is a linear search by value. A GUID not in the map, such as StudioJournal, returns
        /// default(ModuleId) because FirstOrDefault yields a default pair.
        /// </summary>
        public static ModuleId ModuleIdFromGuid(Guid moduleGuid)
        {
            return ModuleMap.FirstOrDefault(x => x.Value == moduleGuid).Key;
        }

        /// <summary>
        /// Returns null for any ModuleId that has no entry in ModuleMap.
        /// </summary>
        public static Guid? GuidFromModuleId(ModuleId moduleId)
        {
            return ModuleMap.TryGetValue(moduleId, out var guid) ? (Guid?)guid : null;
        }

        public static TestId ToTestId(this string testName)
        {
            // The name must match a TestId member exactly, because this call is case-sensitive;
            // any other string throws ArgumentException.
            return (TestId) Enum.Parse(typeof(TestId), testName);
        }

        /// <summary>
        /// Left, Right and Both map to 2, 3 and 4. Every other value, including None, maps to 1.
        /// </summary>
        public static int ToAtlasEarside(this Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:  return 2;
                case Earside.Right: return 3;
                case Earside.Both:  return 4;
                default:            return 1;
            }
        }
        public static Earside FromAtlasEarside(this int earside)
        {
            switch (earside)
            {
                case 2: return Earside.Left;
                case 3: return Earside.Right;
                case 4: return Earside.Both;
                case 1: // fall through
                // Any code outside 2 to 4 reads as None, so round trips only preserve Left,
                // Right and Both.
                default:  return Earside.None;
            }
        }
    }
}
