/*
 * Converts calibration data between device structs and XML-serializable tables. Each table's
 * constructor copies a device struct in, and its ToDeviceFormat method builds a fresh struct back.
 * The standard table keeps 12 tone values and 12 narrow-band values plus scalar wn, sn, line and
 * digital entries. The HF table keeps only a transducer and 9 tone and 9 narrow-band values. Every
 * array copy uses these fixed counts, so struct arrays must hold at least that many entries.
 */
using System;
using System.Xml.Serialization;

namespace WelvoVex
{
    public class CalibrationValues
    {
        public Int32[] tono;
        public Int32[] nbn;
        public Int32 wn;
        public Int32 sn;
        public Int32 line;
        public Int32 digital;
    }

    public class CalibrationTable
    {
        [XmlElement("TRANSDUCER")]
        public short Transducer;

        [XmlElement("TONE")]
        public short[] Tone;

        [XmlElement("NBN")]
        public short[] Nbn;

        [XmlElement("WN")]
        public short Wn;

        [XmlElement("SN")]
        public short Sn;

        [XmlElement("LINE")]
        public short Line;

        /// <summary>
        /// Mic is not written to or read from XML, so it keeps its default of 0 after
        /// deserialization.
        /// </summary>
        [XmlIgnore]
        public short Mic;

        [XmlElement("DIGITAL")]
        public short Digital;

        public CalibrationTable()
        {
            Transducer = 0;
            // The default size matches the 12 entries that ToDeviceFormat copies, so a default
            // table can be converted without an exception.
            Tone = new short[12];
            Nbn = new short[12];
            Wn = 0;
            Sn = 0;
            Line = 0;
            Mic = 0;
            Digital = 0;
        }

        public CalibrationTable(Calibration_Typedef cal)
        {
            Transducer = cal.trasduttore;

            Tone = new short[12];
            Nbn = new short[12];

            // Array.Copy throws if cal.tono or cal.nbn is null or shorter than 12.
            Array.Copy(cal.tono, Tone, 12);
            Array.Copy(cal.nbn, Nbn, 12);      
            
            Wn = cal.wn;
            Sn = cal.sn;

            // Line and Mic both come from ext1, and ext2 is not read.
            Line = cal.ext1;
            Mic = cal.ext1;
            Digital = cal.digital;
        }

        public Calibration_Typedef ToDeviceFormat()
        {
            Calibration_Typedef cal = new Calibration_Typedef();

            cal.trasduttore = Transducer;
            cal.tono = new short[12];
            cal.nbn = new short[12];
            Array.Copy(Tone, cal.tono, 12);
            Array.Copy(Nbn, cal.nbn, 12);
            cal.wn = Wn;
            cal.sn = Sn;
            // Line goes to both ext1 and ext2, and Mic is not written, so after a round trip ext2
            // equals ext1.
            cal.ext1 = Line;
            cal.ext2 = Line;
            cal.digital = Digital;

            return cal;
        }
    }

    public class CalibrationTableHF
    {
        [XmlElement("TRANSDUCER")]
        public short Transducer;

        [XmlElement("TONE")]
        public short[] Tone;

        [XmlElement("NBN")]
        public short[] Nbn;

        public CalibrationTableHF()
        {
            Transducer = 0;
            // HF tables hold 9 points per array instead of 12.
            Tone = new short[9];
            Nbn = new short[9];
        }

        public CalibrationTableHF(CalibrationHF_Typedef cal)
        {
            Transducer = cal.trasduttore;
            Tone = new short[9];
            Nbn = new short[9];
            Array.Copy(cal.tono, Tone, 9);
            Array.Copy(cal.nbn, Nbn, 9);
        }

        public CalibrationHF_Typedef ToDeviceFormat()
        {
            CalibrationHF_Typedef cal = new CalibrationHF_Typedef();

            cal.trasduttore = Transducer;
            cal.tono = new short[9];
            cal.nbn = new short[9];
            // This throws if Tone or Nbn was deserialized with fewer than 9 elements or left null.
            Array.Copy(Tone, cal.tono, 9);
            Array.Copy(Nbn, cal.nbn, 9);
            return cal;
        }
    }

}
