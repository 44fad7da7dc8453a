/*
 * Holds fixed module identifiers as GUID-formatted string constants, set out in
 * blank-line-separated groups. The class has no state or methods, so callers only read these
 * values, typically to match them against identifiers held elsewhere.
 */
namespace OtoAccess.Dataset
{
    /// <summary>
    /// Each value is a const, so it is copied into every assembly that references it at compile
    /// time; a changed value only reaches those assemblies after they are rebuilt.
    /// </summary>
    public static class KnownModules
    {
        public const string Aud = @"FAB204EE-4F52-4D9C-BEFF-C452E8A3F392";

        /// <summary>
        /// The names in this group share a prefix, but their values are independent GUIDs with no
        /// shared pattern or ordering.
        /// </summary>
        public const string SelviTix_VO = @"ADC625FB-7440-4508-9A14-C614EFF9F1AB";
        public const string SelviTix_IMP = @"64735DDC-40D8-48A3-9C24-FAA5AFA4B281";
        public const string SelviTix_HIT = @"76807186-B4AE-4AC2-A036-E59A30EE97C5";
        public const string SelviTix_REM = @"6B4D8CF1-6EA2-452A-98BD-C3E3E97CA196";
        public const string SelviTix_AUD = @"8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA";

        public const string M_Aud = @"AA2B7A1F-06E1-4CBB-B547-708A920AF16D";
        public const string M_Imp = @"60518E9E-A823-4AB5-91AC-11879AFC140B";
        public const string M_Oae = @"B91F3658-E658-403B-A196-9226A4655328";
        public const string M_Abr = @"20E9A809-4A22-4E11-A3A1-4926E50129B9";

        public const string MAICO = @"0E72DEFC-986F-46AD-85F3-F6DF2736477F";
        public const string Csvv = @"3B862543-3ABC-4C0C-AE7C-5510DBE2CBFE";
        public const string EtyOae = @"75F75E1B-DF59-4B69-A857-B9708E9AFC90";
        public const string Vhit = @"0E724330-AD17-424F-93D9-7C95BF47C579";
        public const string Vo = @"3140A0C3-6F55-4976-86DC-AB2D9648DFC7";
        public const string Vf = @"A039385B-D5D2-4A31-AED9-3BF764217682";

        public const string VngMfc = @"53EF9DAF-251B-4289-BC4F-D50C5AA62C16";
        public const string Eng = @"96A99D96-8707-448B-85C6-04567AF661A4";
        public const string Vng = @"EA4B5EDA-ADB5-4404-BB23-7FC7B86B47C4";
        public const string Ep = @"4ED24978-5638-4A38-B3E9-74A1301AA9B2";
        public const string Vemp = @"8AF89031-6758-4ECF-B3BA-4947F86EEF1E";

        public const string Teoae = @"0DF98D5C-6AB7-4EF5-A068-F22F59D33E46";
        public const string Rem = @"C7293566-CE90-4D57-BB83-F1860704C13E";
        public const string Dpoae = @"9CBCA006-07FF-42C3-8DCA-CBA639D33DCE";
        public const string Imp = @"2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4";
        public const string Hit = @"A0AB6810-9B3A-4887-B869-B8841AF77EA7";
        public const string Assr = @"A3A84E8B-F8BD-47A8-BD7F-88448D32E763";
        public const string Abris = @"D55BBDBB-6B53-4191-B23C-905AE1639DF4";
        /// <summary>
        /// Unlike the others, this value includes surrounding braces, so a plain ordinal string
        /// comparison against the unbraced form of the same GUID would not match.
        /// </summary>
        public const string GSI = @"{9CC34CC0-2B0E-41FE-AC04-5170DE123601}";
        /// <summary>
        /// This entry is a distinct GUID of its own, not an empty or all-zero value.
        /// </summary>
        public const string Unknown = @"D0528386-9AB2-4CF7-A66D-95F602DFC40E";

        /// <summary>
        /// This value uses lowercase hex while the rest use uppercase, so a case-sensitive string
        /// comparison must supply it in exactly this case.
        /// </summary>
        public const string VRA = @"803bef73-52fd-4a16-ba81-27b52cd2ebee";
    }
}
