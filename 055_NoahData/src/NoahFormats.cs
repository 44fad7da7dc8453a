using Common.Interfaces.Enums;

namespace NoahData
{
    /// <summary>
    /// Data format codes of the Noah XML standards the converters write.
    /// </summary>
    public static class NoahFormats
    {
        /// <summary>
        /// The compatible format is the one every Noah reads (500); otherwise the newest one written
        /// for the module (502 for audiograms, whose transducer names it extends).
        /// </summary>
        public static short ToNoahFormat(this ModuleId moduleId, bool compatible)
            => (short)(!compatible && moduleId == ModuleId.Aud ? 502 : 500);
    }
}
