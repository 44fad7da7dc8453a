/*
 * Converts a session's data sets to and from the byte payload of a database test record.
 * PopulateAction serialises session.DataSets to UTF-8 JSON, finds or creates the test whose name
 * matches the session description, and stores the bytes there; for Tinnitus it also writes a
 * settings record with Version 2. ParseAction reads the first test of a database session back into
 * a caller's list and picks the reader by test name and settings version. Tinnitus records written
 * by PopulateAction therefore load as JSON, while older Tinnitus records are kept as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Formatting = Newtonsoft.Json.Formatting;
using ISession = SELDAVEX.Common.DatabaseInterface.ISession;

namespace OtoAccess
{
    internal class LegacyDataSetConverter
    {
        /// <summary>
        /// Settings JSON stored beside Tinnitus data, and Version is its only field. PopulateAction
        /// writes 2, and ParseAction reads 2 or higher as the plain JSON layout.
        /// </summary>
        internal class TestSettings
        {
            public int Version { get; set; }
        }


        /// <summary>
        /// Writes the session's data sets into the matching test of atlasSession. It does not save
        /// atlasSession itself, so the caller must persist the change.
        /// </summary>
        public static void PopulateAction(OtoAccessSession session, ISession atlasSession)
        {
            byte[] binary = null;

            TestSettings testSettings = null;

            // Both branches serialise the same way; the Tinnitus branch also creates testSettings,
            // so only Tinnitus tests get a Settings value.
            if (session.ModuleId != ModuleId.Tinnitus)
            {
                using var memStream = new MemoryStream();
                // The writer is disposed at the end of this inner block, so all buffered bytes are
                // in memStream before ToArray copies them out.
                using (var stringWriter = new StreamWriter(memStream, Encoding.UTF8, 1024 * 8, true))
                {
                    JsonTools.Save(session.DataSets, stringWriter, SessionSerializerHelper.GetSerializer());
                    stringWriter.Flush();
                }

                binary = memStream.ToArray();
            }
            else
            {
                // save settings
                testSettings = new TestSettings { Version = 2 };

                using var memStream = new MemoryStream();
                using (var stringWriter = new StreamWriter(memStream, Encoding.UTF8, 1024 * 8, true))
                {
                    JsonTools.Save(session.DataSets, stringWriter, SessionSerializerHelper.GetSerializer());
                    stringWriter.Flush();
                }

                binary = memStream.ToArray();
            }


            if(binary == null)
                return;

            // Matches the test by name against the session description, so saving again overwrites
            // the same record instead of adding another one.
            var test = atlasSession.Tests.FirstOrDefault(t => t.Name == session.Description);

            // handle legacy that has a test missing, like as in the past Pure Tone was stored
            // with a test of ModuleId Middle Ear incorrectly.
            try
            {
                // A missing test is created on the session and given the session's name and ear
                // side. For example, Earside.Left is stored as 2.
                if (test == null)
                {
                    test = atlasSession.GetInstance<ITest>();
                    test.Name = session.Description;
                    test.EarSideId = session.Earside.ToAtlasEarside();
                }

                test.Data = binary;

                if (testSettings != null)
                {
                    test.Settings = JsonTools.SaveText(testSettings);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                ErrorLogger.Log("OtoAccess", e);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when at least one non-null data set was loaded. An empty session, a
        /// StudioJournal test, or any exception gives false. Exceptions are logged and never
        /// rethrown.
        /// </summary>
        public static bool ParseAction(IList<IDataSet> dataSets, ISession atlasSession)
        {
        

            void _LoadDataSets(IList<IDataSet> dataSets, byte[] data)
            {
                using var ms = new MemoryStream(data);
                using var sr = ms.CreateStreamReader(leaveOpen: false, bufferSize: 1024);
                JsonTools.Load(dataSets, sr, SessionSerializerHelper.GetSerializer());
            }

            try
            {
                TestSettings testSettings = null;

                // Only the first test is read, whereas PopulateAction looks up the test by name.
                var test = atlasSession.Tests?.FirstOrDefault();
                if (test == null)
                    return false;

                if (test.Settings != null)
                {
                    testSettings = new TestSettings();
                    // Settings that fail to parse are dropped, so a Tinnitus test with such
                    // settings takes the hybrid path below.
                    if (!JsonTools.LoadText(testSettings, test.Settings))
                    {
                        testSettings = null;
                    }
                }

                // The list is cleared before loading, so after an exception it may be empty or
                // partly filled.
                dataSets.Clear();
                switch (test.Name)
                {
                    // Tinnitus and Studio Journal use different serialisers
                    case "StudioJournal":
                        // Journal tests contribute no data sets here; they are read by
                        // OtoAccessJournal instead.
                        break;
                    // For example, Settings written by PopulateAction hold Version 2, so the data
                    // is read as JSON data sets like the default case.
                    case "Tinnitus" when testSettings != null && testSettings.Version >= 2: // Tinnitus Text Style Parsing.
                        // Non hybrid
                        _LoadDataSets(dataSets, test.Data);
                        break;
                    // A Tinnitus test with no settings, unreadable settings, or Version below 2 is
                    // wrapped whole in one TinnitusDataSet and is not parsed here.
                    case "Tinnitus": //hybrid, create data from existing json string. mono only for compatibility mode
                        dataSets.Add(new TinnitusDataSet() { LegacyData = test.Data });
                        break;
                    default:
                        _LoadDataSets(dataSets, test.Data);
                        break;
                }

                dataSets.RemoveAll(d => d == null); // do not remove - there has been a single case of a database record that stored null in the array!

                return dataSets.Any();
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccessData", e);
            }

            return false;
        }
    }
}
