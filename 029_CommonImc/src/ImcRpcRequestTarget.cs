/*
 * Holds the settings for one RPC request target as public read-write properties with no logic or
 * validation, so each field keeps its type default (null, 0 or false) until a caller sets it.
 */
using Newtonsoft.Json;

namespace Common.Imc
{
    /// <summary>
    /// Class for creating a request on imc service RPC
    /// </summary>
    class ImcRpcRequestTarget
    {
        public string rationale { get; set; }

        public string clientType { get; set; }

        /// <summary>
        /// Plain int with no range check; it stays 0 when unset, like the other int properties.
        /// </summary>
        public int level { get; set; }

        public string languageTonality { get; set; }

        public string hearingAidExperience { get; set; }

        public bool useBC { get; set; }

        public string side { get; set; }

        public bool binauralFitting { get; set; }

        public string circuitType { get; set; }

        public int widebandCompressionThreshold { get; set; }

        /// <summary>
        /// Uses a capital B, unlike widebandCompressionThreshold, so any code that matches these
        /// names must use each spelling as written.
        /// </summary>
        public string wideBandCompressionSpeed { get; set; }

        public string limiting { get; set; }

        public string programType { get; set; }

        public string verificationSignal { get; set; }

        public string referencePosition { get; set; }

        public int referenceOrientation { get; set; }
    }
}
