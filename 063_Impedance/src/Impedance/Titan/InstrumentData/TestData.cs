/*
 * Turns Titan test XML, given as UTF-8 bytes, a string or an XDocument, into a TestData holding
 * either a tympanometry or a reflex test. Deserialize strips namespaces in place, reads only
 * TestName through TestBase, then reads the whole document again with the matching serializer
 * type. All three test types share the root name Test, which lets one document be read as any of
 * them. The extension methods map the local enums onto Earside and ImpOutputType and parse
 * frequency strings.
 */
using Common.Interfaces.Enums;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Impedance.Titan.InstrumentData
{
    public enum TestNames
    {
        TYMP = 0,
        Reflex = 1
    }

    public enum ReflexOutputType
    {
        Ipsi = 0,
        Contra = 1
    }

    [Serializable]
    public struct XYZData
    {
        public double X;
        public double Y;
        public double Z;
    }

    [Serializable]
    public class TympMeasured
    {
        public Ear EarSide;

        public double Volume;

        public double PeakPressure;

        public double PressureGradient;

        public double Compliance;

        public int ProbeFrequency;

        public bool IsValidVolume;

        public XYZData[] Measurement;
    }

    [Serializable]
    public class TympCalculated
    {
    }

    [Serializable]
    public class TympRecordedData
    {
        /// <summary>
        /// With XmlElement on an array, each Measured element sits directly under RecordedData with
        /// no wrapping element, and the same holds for ReflexRecordedData.
        /// </summary>
        [XmlElement("Measured")]
        public TympMeasured[] Measured;
    }

    [Serializable]
    public class TympData
    {
        [XmlElement("RecordedData")]
        public TympRecordedData RecordedData;
    }

    /// <summary>
    /// Reads only TestName from a Test document, because XmlSerializer skips the unknown Data
    /// element, so Detect works on either test kind.
    /// </summary>
    [Serializable]
    [XmlRoot("Test")]
    public class TestBase
    {
        public TestNames TestName;
    }

    [Serializable]
    [XmlRoot("Test")]
    public class TympTest
    {
        public TestNames TestName;

        public TympData Data;
    }

    [Serializable]
    public struct XYData
    {
        public int X;
        public double Y;
    }

    [Serializable]
    public class ReflexMeasured
    {
        public Ear EarSide;

        public double Level;

        public double Pressure;

        public string Stimulus;

        public ReflexOutputType Output;

        public string ProbeToneFrequency;

        public bool ReflexDetected;

        public XYData[] Measurement;
    }

    [Serializable]
    public class ReflexRecordedData
    {
        [XmlElement("Measured")]
        public ReflexMeasured[] Measured;
    }

    [Serializable]
    public class ReflexData
    {
        [XmlElement("RecordedData")]
        public ReflexRecordedData RecordedData;
    }

    [Serializable]
    [XmlRoot("Test")]
    public class ReflexTest
    {
        public TestNames TestName;

        public ReflexData Data;
    }

    public static class TestDataExtensions
    {
        /// <summary>
        /// Ear.Undefined and any value outside the three named cases map to Earside.None.
        /// </summary>
        public static Earside ToEarside(this Ear ear)
        {
            switch (ear)
            {
                case Ear.Left: return Earside.Left;
                case Ear.Right: return Earside.Right;
                case Ear.Both: return Earside.Both;
            }

            return Earside.None;
        }

        /// <summary>
        /// Any value other than Ipsi or Contra maps to ImpOutputType.Undefined.
        /// </summary>
        public static ImpOutputType ToOutputType(this ReflexOutputType type)
        {
            switch (type)
            {
                case ReflexOutputType.Ipsi: return ImpOutputType.Ipsi;
                case ReflexOutputType.Contra: return ImpOutputType.Contra;
            }

            return ImpOutputType.Undefined;
        }

        /// <summary>
        /// Null or empty gives 0, and a plain number such as "1000" is parsed directly; non-numeric
        /// text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static int FixFrequency(this string frequency)
        {
            if (string.IsNullOrEmpty(frequency))
            {
                return 0;
            }

            // fix the frequency, on local hardware they will be encoded something like this _2000_Hz
            if (frequency[0] == '_')
            {
                // For "_2000_Hz", Split('_') yields "", "2000", "Hz", so index 1 gives 2000; for
                // "_2_kHz" the check below turns 2 into 2000.
                var result = Convert.ToInt32(frequency.Split('_')[1]);
                if (frequency.IndexOf("_kHz") != -1)
                {
                    result *= 1000;
                }

                return result;
            }

            return Convert.ToInt32(frequency);
        }
    }

    /// <summary>
    /// When Deserialize returns an object, exactly one of these two fields is set, matching the
    /// detected test name, and the other stays null.
    /// </summary>
    public class TestData
    {
        public TympTest TympTest;
        public ReflexTest ReflexTest;

        public static TestData Deserialize(byte[] bin)
        {
            string xml = Encoding.UTF8.GetString(bin);
            return Deserialize(xml);
        }

        public static TestData Deserialize(string xml)
        {
            XDocument doc = XDocument.Parse(xml);
            return Deserialize(doc);
        }

        private static TestNames Detect(XDocument doc)
        {
            var reader = doc.CreateReader();
            var serializer = new XmlSerializer(typeof(TestBase));
            var test = (TestBase)serializer.Deserialize(reader);
            return test.TestName;
        }

        public static TestData Deserialize(XDocument doc)
        {
            // Namespaces go first because both the serializers and detection expect unqualified
            // names; the caller's XDocument is changed in place.
            RemoveNamespaces(doc);
            TestNames detectedTestName = Detect(doc);

            // A fresh reader is needed because Detect consumed its own reader over the document.
            var reader = doc.CreateReader();
            if (detectedTestName == TestNames.TYMP)
            {
                var serializer = new XmlSerializer(typeof(TympTest));
                var test = (TympTest)serializer.Deserialize(reader);

                return new TestData { TympTest = test };
            }
            else if (detectedTestName == TestNames.Reflex)
            {
                var serializer = new XmlSerializer(typeof(ReflexTest));
                var test = (ReflexTest)serializer.Deserialize(reader);

                return new TestData { ReflexTest = test };
            }

            return null;
        }

        /// <summary>
        /// Makes every element and attribute name local-only, so the unqualified serializer
        /// mappings match.
        /// </summary>
        private static void RemoveNamespaces(XDocument doc)
        {
            var descendants = doc.Descendants();
            // Declarations are removed before the loop, so they are not copied back below as
            // ordinary attributes named after their prefix.
            descendants
                    .Attributes()
                    .Where(a => a.IsNamespaceDeclaration)
                    .Remove();

            foreach (var element in descendants)
            {
                element.Name = element.Name.LocalName;

                // Attributes are rebuilt with local names and the same values, keeping their
                // order; ToArray materializes them before ReplaceAttributes clears the originals.
                var attributes = element.Attributes().Select(originalAttribute => new XAttribute(originalAttribute.Name.LocalName, originalAttribute.Value));

                element.ReplaceAttributes(attributes.ToArray());
            }
        }
    }
}
