/*
 * Fixed GUIDs that tag database sessions by module; OtoAccessMapper pairs eight of them with
 * ModuleId values, and OtoAccessJournal uses StudioJournal to create and find journal sessions.
 */
using System;

namespace OtoAccess
{
    internal static class KnownModuleGUIDs
    {
        // legacy GUIDS are not recyclable!
        public static Guid Aud = Guid.Parse("FAB204EE-4F52-4D9C-BEFF-C452E8A3F392");
        public static Guid Vo = Guid.Parse("3140A0C3-6F55-4976-86DC-AB2D9648DFC7");
        public static Guid Rem = Guid.Parse("C7293566-CE90-4D57-BB83-F1860704C13E");
        public static Guid Imp = Guid.Parse("2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4");
        public static Guid Hit = Guid.Parse("A0AB6810-9B3A-4887-B869-B8841AF77EA7");
        public static Guid Vng = Guid.Parse("EA4B5EDA-ADB5-4404-BB23-7FC7B86B47C4");
        public static Guid VRA = Guid.Parse("803bef73-52fd-4a16-ba81-27b52cd2ebee");
        public static Guid Tinnitus = Guid.Parse("ECFAA1A6-8E29-4F2B-807D-C76BDE949D16");
        public static Guid StudioJournal = Guid.Parse("0A2CD282-B93D-4EEA-A431-5F664A4BABAC");
        /// <summary>
        /// No mapping in this code contains Unknown, so ModuleIdFromGuid returns default(ModuleId)
        /// for it, the same as for any GUID it does not know.
        /// </summary>
        public static Guid Unknown = Guid.Parse("D0528386-9AB2-4CF7-A66D-95F602DFC40E");
    }
}
