using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Cores.Core.Aud
{
    /// <summary>
    /// A transducer model of the transducer data file (Transducers.json beside this assembly): its
    /// name and its reference levels (RETSPL in dB re 20 µPa, for bone the force levels in dB re
    /// 1 µN) per standard and coupler, as the ISO 389 parts and ANSI S3.6 give them.
    /// </summary>
    public class TransducerModel
    {
        private static TransducerLibrary s_library;

        public string Name { get; set; }

        public List<ReferenceTable> References { get; set; } = new List<ReferenceTable>();

        /// <summary>The couplers of the data file.</summary>
        public static IList<Coupler> Couplers => Library.Couplers;

        /// <summary>
        /// The model of a transducer id ("name" or "device serial:name"); null when the data file
        /// has none of that name.
        /// </summary>
        public static TransducerModel Find(string id)
        {
            var name = id?.Substring(id.LastIndexOf(':') + 1);
            return Library.Transducers.FirstOrDefault(m => string.Equals(m.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        private static TransducerLibrary Library
        {
            get
            {
                if (s_library == null)
                {
                    var path = Path.Combine(Path.GetDirectoryName(typeof(TransducerModel).Assembly.Location), "Transducers.json");
                    s_library = JsonConvert.DeserializeObject<TransducerLibrary>(File.ReadAllText(path));
                }
                return s_library;
            }
        }

        private class TransducerLibrary
        {
            public List<Coupler> Couplers { get; set; } = new List<Coupler>();

            public List<TransducerModel> Transducers { get; set; } = new List<TransducerModel>();
        }
    }

    /// <summary>The reference levels by frequency on one coupler, for the standards that give them.</summary>
    public class ReferenceTable
    {
        public List<AudStandard> Standards { get; set; } = new List<AudStandard>();

        public string Coupler { get; set; }

        public SortedDictionary<int, double> Levels { get; set; } = new SortedDictionary<int, double>();
    }

    public class Coupler : ICoupler
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string[] CorrectionFiles { get; set; } = new string[0];
    }
}
