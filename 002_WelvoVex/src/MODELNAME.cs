/*
 * Maps each BOARDMODEL value to an upper-case display name, with NOT_DEFINED mapped to "UNKNOWN
 * MODEL". The table is built once, when the class is first used.
 */
using System.Collections.Generic;
namespace WelvoVex
{
    public static class MODELNAME
    {
        /// <summary>
        /// Reading with the indexer throws KeyNotFoundException for any BOARDMODEL value without an
        /// entry here, while TryGetValue returns false instead. The two VRA names put BASIC or PLUS
        /// before VRA, the reverse of the enum members' word order.
        /// </summary>
        public static readonly Dictionary<BOARDMODEL, string> Name = new Dictionary<BOARDMODEL, string>()
        {
            {BOARDMODEL.NOT_DEFINED, "UNKNOWN MODEL" },
            {BOARDMODEL.BELL_BASIC, "BELL BASIC" },
            {BOARDMODEL.BELL_PLUS, "BELL PLUS" },
            {BOARDMODEL.HARP_BASIC, "HARP BASIC" },
            {BOARDMODEL.HARP_PLUS, "HARP PLUS" },
            {BOARDMODEL.PIANO_BASIC, "PIANO BASIC" },
            {BOARDMODEL.PIANO_PLUS, "PIANO PLUS" },
            {BOARDMODEL.PIANO_VRA_BASIC, "PIANO BASIC VRA" },
            {BOARDMODEL.PIANO_VRA_PLUS, "PIANO PLUS VRA"},
            {BOARDMODEL.CELLO, "CELLO" },
            {BOARDMODEL.CELLO_AERO, "CELLO AERO"},
            {BOARDMODEL.PICCOLO_BASIC, "PICCOLO BASIC" },
            {BOARDMODEL.PICCOLO_PLUS, "PICCOLO PLUS" },
            {BOARDMODEL.PICCOLO_SPEECH, "PICCOLO SPEECH" },
            {BOARDMODEL.PICCOLO_BASIC_AERO, "PICCOLO BASIC AERO" },
            {BOARDMODEL.PICCOLO_PLUS_AERO, "PICCOLO PLUS AERO" },
            {BOARDMODEL.PICCOLO_SPEECH_AERO, "PICCOLO SPEECH AERO" },
            {BOARDMODEL.FLUTE, "FLUTE" },
            {BOARDMODEL.FLUTE_HF, "FLUTE HF" },
            {BOARDMODEL.FLUTE_PLUS, "FLUTE PLUS" },
            {BOARDMODEL.VIOLA_BASIC, "VIOLA BASIC" },
            {BOARDMODEL.VIOLA_PLUS, "VIOLA PLUS" },
            {BOARDMODEL.CLARINET_BASIC, "CLARINET BASIC" },
            {BOARDMODEL.CLARINET_PLUS, "CLARINET PLUS" },
            {BOARDMODEL.TIMPANI, "TIMPANI"},
            {BOARDMODEL.TIMPANI_DOCKING, "TIMPANI DOCKING" },
            {BOARDMODEL.TRIANGLE, "TRIANGLE" },
            {BOARDMODEL.EASYTYMP, "EASYTYMP"},
            {BOARDMODEL.EASYTYMP_DOCKING, "EASYTYMP DOCKING"}
        };
    }
}
