using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Hardware.Impedance.ImpCommon;
using System;
using System.IO;
using System.Text;
using System.Windows.Threading;
using Tools;

namespace Hardware.Impedance
{
    /// <summary>
    /// Base of the impedance sources of the *.imp.dll plug-ins: the common IImpSource state, the
    /// events (raised on the thread that created the source, the UI thread) and the device
    /// licence check.
    /// </summary>
    public abstract class BaseImpSource : IImpSource
    {
        private const string c_keyExtension = ".key";
        private const string c_transferExtension = ".transfer";

        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        public virtual string Id => Name;
        public abstract string Name { get; }
        public string Serial { get; protected set; }

        public abstract void Start();
        public abstract void Stop();
        public abstract bool IsStarted { get; }

        public bool DoesAutoTransfer { get; protected set; }

        public virtual void Transfer()
        {
        }

        public virtual bool SupportReadyToTransferEvent => false;
        public event Action<bool> ReadyToTransfer;

        public virtual bool CanLoadFiles => false;

        public virtual void LoadFile(string path)
        {
        }

        public string DataPath { get; protected set; }
        public string DataFilter { get; protected set; }

        public event Action<Earside, object, DateTime?> NewTympCurveReady;
        public event Action<Earside, object, DateTime?> NewReflexLineReady;
        public event Action<string> Error;

        public virtual ISettings Settings => null;

        protected IConfiguration Configuration => SuiteProps.Configuration;

        protected void SendNewTympCurveReady(Earside side, object curve, DateTime? time = null)
        {
            Raise(() => NewTympCurveReady?.Invoke(side, curve, time));
        }

        protected void SendNewReflexCurveReady(Earside side, object line, DateTime? time = null)
        {
            Raise(() => NewReflexLineReady?.Invoke(side, line, time));
        }

        protected void SendError(string text)
        {
            Raise(() => Error?.Invoke(text));
        }

        protected void InvokeReadyToTransfer(bool ready)
        {
            Raise(() => ReadyToTransfer?.Invoke(ready));
        }

        private void Raise(Action action)
        {
            if (m_dispatcher.CheckAccess())
                action();
            else
                m_dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        #region Transfer time

        private TransferTimes m_transferTimes;

        private TransferTimes TransferTimes => m_transferTimes
            ?? (m_transferTimes = new TransferTimes(Path.Combine(Configuration.DataPath, "Impedance", Id + c_transferExtension)));

        /// <summary>
        /// Newest record time that the last transfer took (previous: the one before it, so that the
        /// last transfer can be taken again); default when there was none.
        /// </summary>
        protected DateTime GetLastTransferTime(bool previous)
        {
            return previous ? TransferTimes.Previous : TransferTimes.Last;
        }

        /// <summary>
        /// Keeps the newest record time of this transfer; lastTime, the time it started after,
        /// becomes the previous one. A transfer that took nothing newer changes nothing.
        /// </summary>
        protected void SetLastTransferTime(DateTime time, DateTime lastTime)
        {
            if (time == default(DateTime) || time == lastTime)
                return;

            TransferTimes.Previous = lastTime;
            TransferTimes.Last = time;
        }

        /// <summary>Ends a transfer: the times set are stored for the next one.</summary>
        protected void TransferEnded()
        {
            TransferTimes.Save();
        }

        #endregion

        #region License

        /// <summary>
        /// True when a key file made for this tag and device serial lies beside the plug-in and
        /// decrypts, with the password (else the tag), to that tag and serial.
        /// </summary>
        protected bool CheckLicense(string tympTag, string deviceSerial, string password = null)
        {
            if (string.IsNullOrEmpty(deviceSerial))
                return false;

            var path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), GetKeyFileName(tympTag, deviceSerial));
            if (!File.Exists(path))
                return false;

            byte[] data = File.ReadAllBytes(path);
            new CryptoWrapper().Decrypt(password ?? tympTag, data);
            return Encoding.UTF8.GetString(data) == GetKeyText(tympTag, deviceSerial);
        }

        /// <summary>
        /// Writes the key file for the tag and device serial into keyDir, and one for the
        /// alternative (old) serial when given.
        /// </summary>
        public static bool MakeLicense(string keyDir, string tympTag, string deviceSerial, string password = null, uint? altDeviceSerial = null)
        {
            if (string.IsNullOrEmpty(deviceSerial))
                return false;

            Directory.CreateDirectory(keyDir);
            WriteKey(keyDir, tympTag, deviceSerial, password);
            if (altDeviceSerial.HasValue)
                WriteKey(keyDir, tympTag, altDeviceSerial.Value.ToString(), password);

            return true;
        }

        private static void WriteKey(string keyDir, string tympTag, string deviceSerial, string password)
        {
            byte[] data = Encoding.UTF8.GetBytes(GetKeyText(tympTag, deviceSerial));
            new CryptoWrapper().Encrypt(password ?? tympTag, data);
            File.WriteAllBytes(Path.Combine(keyDir, GetKeyFileName(tympTag, deviceSerial)), data);
        }

        private static string GetKeyFileName(string tympTag, string deviceSerial) => $"{tympTag}_{deviceSerial}{c_keyExtension}";

        private static string GetKeyText(string tympTag, string deviceSerial) => $"{tympTag}|{deviceSerial}";

        #endregion
    }
}
