/*
 * Reads device record files, turns each one into tympanogram and acoustic reflex curves, and hands
 * them on through SendNewTympCurveReady and SendNewReflexCurveReady. ProcessFile reads the whole
 * file and marshals it into a Record. It checks the license against the serial in the header and,
 * only if that passes, converts both ear blocks in order. Start and Stop flip m_isStarted and
 * start or stop the file watcher and Ir. LoadFile runs the same processing for a path it is given.
 */
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using System;
using Common.Data.Impedance.Tympanometry;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Hardware.Impedance.MT10v2
{
    public class MT10v2ImpSource : BaseImpFileSource
    {
        /// <summary>
        /// Guards Start and Stop so that repeated calls do nothing until the state flips.
        /// </summary>
        private bool m_isStarted;

        private const string c_name = "MT10v2";
        private const string c_dataFilter = "MT10 Files (*.apx)|*.apx";
        private const string c_keyPassword = "<license-key-password>";

        public MT10v2ImpSource()
        {
            DataPath = Path.Combine(SuiteProps.Configuration.DataPath, "Impedance\\MT10v2\\");
            DataFilter = c_dataFilter;
            DoesAutoTransfer = true;

            AllowedFileExtension = ".apx";
        }

        protected override void ProcessFile(string fullPath, bool manualLoad)
        {
            // A null parser ends processing with nothing sent.
            var parser = OpenFile(fullPath);
            if (parser == null)
            {
                return;
            }

            using (parser)
            {
                byte[] bytes = new byte[parser.Length];
                // The whole stream is read at once. BytesToStructure then copies exactly the
                // struct's marshalled size, so a file shorter than that makes Marshal.Copy throw.
                parser.Read(bytes, 0, (int) parser.Length);
                Record record = BytesToStructure<Record>(bytes);

                // The serial is read from the header before any data is sent, and a failed license
                // check reports an error and drops the whole file.
                Serial = ToString(record.PatientHeader.TympanometerSerialNumber);
                if (!CheckLicense(Serial))
                {
                    SendError("License failed");
                    return;
                }

                DateTime? testDate = ToDateTime(record.PatientHeader.DateOfTest);

                foreach (var result in record.Results)
                {
                    // Zero means left; every other value is treated as right.
                    Earside ear = result.WhichEarIsIt == 0 ? Earside.Left : Earside.Right;

                    // Volume and compliance are stored in thousandths, so a stored 1250 becomes
                    // 1.25.
                    TympCurveData data = new TympCurveData
                    {
                        Volume = result.EarCanalVolume / 1000.0,
                        EarPressure = result.peakPressure,
                        Compliance = result.MaximumCompliance / 1000.0,
                        SweepSpeed = result.SweepSpeed
                    };

                    // All 100 samples are sent, and the pressure falls by 6 per sample from the
                    // nominal start: a start of 200 ends at 200 - 99*6 = -394.
                    int pressure = result.NominalSweepStartPressure;
                    foreach (short p in result.TympArray)
                    {
                        data.Add(new TympDataPoint
                        {
                            Pressure = pressure,
                            Impedance = p / 1000.0
                        });

                        pressure -= 6;
                    }

                    SendNewTympCurveReady(ear, data, testDate);

                    //create list of data lines
                    List<ReflexDataLine> reflexDataLines = new List<ReflexDataLine>();

                    //loop through frequencies
                    for (int i = 0; i < result.StapToneFrequenciesUsed.Length; i++)
                    {
                        int frequency = result.StapToneFrequenciesUsed[i];
                        // A zero frequency ends the list of used tones. Frequencies above 8000 are
                        // skipped, but the tones after them are still read.
                        if (frequency <= 0)
                            break;

                        if (frequency > 8000)
                            continue;

                        REFLEX_RESULTS_PER_TONE perTone = result.ReflexResultsPerTone[i];

                        //find or create relfex data line
                        var line = reflexDataLines.FirstOrDefault(n => n.Frequency == frequency);
                        // A tone that repeats a frequency adds its levels to the existing line, so
                        // each frequency yields one line.
                        if (line == null)
                        {
                            line = new ReflexDataLine
                            {
                                Frequency = frequency,
                                OutputType = ImpOutputType.Contra,
                                SignalType = ImpSignalType.PureTone,
                                ProbeFrequency = result.TympToneFrequencyUsed,
                                Volume = result.EarCanalVolume / 1000.0
                            };
                            reflexDataLines.Add(line);
                        }

                        //loop through levels
                        for (int j = 0; j < perTone.ReflexResultsPerLevel.Length; j++)
                        {
                            REFLEX_RESULTS_PER_LEVEL perLevel = perTone.ReflexResultsPerLevel[j];

                            // Untested levels are skipped, and the dB level comes from
                            // StapToneDbLevelUsed at the same index j.
                            if (perLevel.ThisReflexLevelTested <= 0)
                                continue;

                            // REFLEX_FOUND is 0, so only that code maps to Found; the other three
                            // codes become NotFound.
                            ReflexCurveData level = new ReflexCurveData
                            {
                                Level = result.StapToneDbLevelUsed[j],
                                MaxImpedanceLevel = perLevel.MaxReflexCompliance / 1000.0,
                                Status = perLevel.ReflexDetected == 0 ? ReflexStatus.Found : ReflexStatus.NotFound
                            };

                            //check reflex tone type
                            if (result.SingleMultipleOrNoiseReflexTonesUsed == 1)
                            {
                                //loop through points
                                int i3 = 0;
                                // With a single tone type, level j reads its own 25-value slice
                                // starting at j*25, so level 2 reads entries 50 to 74. The x
                                // values run 0, 60, … 1440.
                                int pressure2 = 0;
                                int temp = j*25;
                                while (i3 < 25)
                                {
                                    var reflexDataPoint = new ReflexDataPoint(pressure2, result.StapedialProcessedDataArray[temp] / 1000.0);
                                    level.Add(reflexDataPoint);

                                    i3++;
                                    temp++;
                                    pressure2 += 60;
                                }

                            }
                            else
                            {
                                // In the other modes only a found reflex gets points, taken from
                                // the slice of tone i. The bound check limits i to 3 or below, so
                                // a fifth tone (i = 4, which would need 125 entries) gets a level
                                // with no points.
                                if(perLevel.ReflexDetected == 0 && (i + 1) * 25 <= result.StapedialProcessedDataArray.Length)
                                {
                                    //loop through points
                                    int i3 = 0;
                                    int pressure2 = 0;
                                    int temp = i * 25;
                                    while (i3 < 25)
                                    {
                                        var reflexDataPoint = new ReflexDataPoint(pressure2, result.StapedialProcessedDataArray[temp] / 1000.0);
                                        level.Add(reflexDataPoint);

                                        i3++;
                                        temp++;
                                        pressure2 += 60;
                                    }
                                }
                            }

                            line.Add(level);
                        }
                    }

                    //send data lines
                    foreach (var line in reflexDataLines)
                    {
                        // Reflex lines are sent after the ear's tympanogram, one per distinct
                        // frequency, in the order each frequency was first seen.
                        SendNewReflexCurveReady(ear, line, testDate);
                    }

                }
            }
        }

        private static T BytesToStructure<T>(byte[] bytes)
        {
            // Allocates unmanaged memory of the struct's marshalled size, copies the bytes in and
            // marshals them back into a managed T. The finally block frees the memory even when
            // the copy or the marshalling throws.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        #region IDataSource Members

        public static string TympName { get { return c_name; } }

        public override string Id { get { return c_name; } }
        public override string Name { get { return c_name; } }

        public override void Start()
        {
            if (m_isStarted)
                return;

            m_isStarted = true;

            StartFileWatcher();
            StartIr();
        }

        public override void Stop()
        {
            if (!m_isStarted)
                return;

            m_isStarted = false;

            StopFileWatcher();
            StopIr();
        }

        public override bool IsStarted { get { return m_isStarted; } }

        #endregion

        public override void LoadFile(string path)
        {
            ProcessFile(path, true);
        }

        /// <summary>
        /// Each 16-bit value is one character. Zero values are dropped wherever they occur instead
        /// of ending the string.
        /// </summary>
        private string ToString(ushort[] bytes)
        {
            string txt = "";
            foreach (ushort b in bytes)
            {
                if (b != 0)
                {
                    txt += ((char) b).ToString();
                }
            }

            return txt;
        }

        private bool CheckLicense(string tympSerial)
        {
            // Checks the serial under the product name "TympMT10v2". MakeLicense uses the same
            // name and password, so the two must stay in step.
            return (CheckLicense("TympMT10v2", tympSerial, c_keyPassword));
        }

        private bool CheckLicense(ushort[] tympSerial)
        {
            return (CheckLicense(ToString(tympSerial)));
        }

        public static bool MakeLicense(string keyDir, string deviceSerial)
        {
            return (MakeLicense(keyDir, "TympMT10v2", deviceSerial, c_keyPassword));
        }

        private DateTime? ToDateTime(ushort[] tm)
        {
            // Only the nine-value layout is accepted. Indices 0 to 5 are seconds, minutes, hours,
            // day, zero-based month and years since 1900, so tm[4] = 0 gives month 1. Out-of-range
            // values make the DateTime constructor throw.
            if (tm == null || tm.Length != 9)
                return null;

            return (new DateTime(1900 + tm[5], tm[4] + 1, tm[3], tm[2], tm[1], tm[0]));
        }
    }
}
