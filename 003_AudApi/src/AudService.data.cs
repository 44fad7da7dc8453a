/*
 * Moves an opaque byte payload between callers and the LegacyData of a tinnitus data set held in
 * the active Aud session, either directly as arrays or through files on disk. SendFile reads a
 * file and passes its bytes to SendData, and ReceiveFile writes out what ReceiveData returns. When
 * data debugging was switched on in OpenLink, each transfer is also written to a file under the
 * company data path.
 */
namespace AudApi
{
    using System;
    using System.IO;
    using System.Linq;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Hardware;

    using Common.Data.Aud.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using System.ServiceModel;
    using Common.Config.TestSettings.Aud.Common;
    using Seldavex.MvvmTools.Services;
    using Common.Data.Aud.Audiometry;
    using System.Security.Policy;
    using Common.Data.Tinnitus;

    internal partial class AudService : MarshalByRefObject, IAudService
    {
        #region Client Data


        private IDatabase Database => m_moduleController.Database;

        public bool SendData(byte[] data)
        {
            ISession session = this.m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            // Only the first item of the session is checked. If it is not a tinnitus data set, a
            // new one is created and added to the session; when there is no session, the new set
            // is added to none.
            TinnitusDataSet dataSet = session?.FirstOrDefault() as TinnitusDataSet;
            if (dataSet == null)
            {
                dataSet = new TinnitusDataSet();
                session?.Add(dataSet);
            }

            // The array is cloned, so later changes the caller makes to its array do not alter the
            // stored data.
            dataSet.LegacyData = (byte[])data.Clone();
            if (this.m_debugData)
            {
                File.WriteAllBytes(Path.Combine(this.m_moduleController.Configuration.CompanyDataPath, "TinnitusWriteData.txt"), data);
            }

            return true;
        }

        public byte[] ReceiveData()
        {
            ISession session = this.m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            TinnitusDataSet dataSet = session?.FirstOrDefault() as TinnitusDataSet;
            if (this.m_debugData)
            {
                if (dataSet?.LegacyData != null)
                {
                    File.WriteAllBytes(Path.Combine(this.m_moduleController.Configuration.CompanyDataPath, "TinnitusReadData.txt"), dataSet.LegacyData);
                }
            }

            // Null when there is no session, when its first item is not a tinnitus data set, or
            // when nothing has been stored yet.
            return dataSet?.LegacyData;
        }

        public bool SendFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            Stream fileStream = File.OpenRead(path);
            byte[] data = new byte[fileStream.Length];
            fileStream.Read(data, 0, (int)fileStream.Length);
            fileStream.Close();
            return this.SendData(data);
        }

        /// <summary>
        /// Returns false when the file cannot be created or when no data is stored. In the second
        /// case an empty file has already been created at path.
        /// </summary>
        public bool ReceiveFile(string path)
        {
            Stream fileStream;
            try
            {
                fileStream = File.Create(path);
            }
            catch (Exception)
            {
                return false;
            }
            byte[] data = this.ReceiveData();
            if (data == null)
            {
                fileStream.Close();
                return false;
            }
            fileStream.Write(data, 0, data.Length);
            fileStream.Close();

            return true;
        }

        #endregion

    }
}
