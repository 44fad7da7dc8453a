using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Microsoft.Win32;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The transducers of the audiometry core and the calibrations that the device stores: the
    /// calibration storage and output map are the device's; calibrations are imported from and
    /// exported to calibration files (.acf), saved and deleted in the device's storage.
    /// </summary>
    public class TransducerManager : ITransducerManager
    {
        private const string CalibrationFileExtension = ".acf";

        public IObservableCollection<ITransducer> Transducers { get; } = new ObservableCollection<ITransducer>();

        public ITransducer FindTransducer(string Id) => Transducers.FirstOrDefault(t => t.Id == Id);

        public ITransducerOutputMap OutputMap => CalibrationStorage?.OutputMap;

        public IHardware Hardware { get; set; }

        private IList<ICoupler> m_couplers;
        private AudStandard m_standard;

        /// <summary>The couplers of the transducer data file.</summary>
        public IList<ICoupler> Couplers => m_couplers ??= TransducerModel.Couplers.Cast<ICoupler>().ToList();

        public ITransducer GetTransducer(OutputType output)
        {
            var map = OutputMap?.OutputMap;
            if (map == null)
                return null;
            return map.TryGetValue(output, out var transducer) || map.TryGetValue(output.Output(), out transducer) ? transducer : null;
        }

        public ITransducer GetTransducer(TransducerType output) => Transducers.FirstOrDefault(t => t.Type == output);

        /// <summary>The standard, which every transducer takes on.</summary>
        public AudStandard Standard
        {
            get => m_standard;
            set
            {
                m_standard = value;
                foreach (var transducer in Transducers)
                    transducer.Standard = value;
            }
        }

        public IAudiometerCalibrationStorage CalibrationStorage => Hardware?.Device?.GetInterface<IAudiometerCalibrationStorage>();

        /// <summary>
        /// The transducer of the id, created (with its model of the transducer data file) and
        /// listed when there is none yet.
        /// </summary>
        public ITransducer CreateTransducer(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags = TransducerFlags.None)
        {
            var transducer = FindTransducer(id);
            if (transducer == null)
                Transducers.Add(transducer = new Transducer(this, id, type, subType, flags));
            return transducer;
        }

        /// <summary>
        /// Reads a calibration file (asked for without a path) into the device's storage and hands it
        /// to its transducer.
        /// </summary>
        public bool ImportCalibration(string path = null)
        {
            var storage = CalibrationStorage;
            if (storage == null || storage.IsReadOnly)
                return false;
            path ??= AskOpenPath();
            var calibration = new TransducerCalibration();
            if (path == null || !calibration.Import(path))
                return false;
            storage.Remove(calibration.TransducerId);
            storage.Add(calibration);
            var transducer = FindTransducer(calibration.TransducerId);
            if (transducer != null)
            {
                calibration.Transducer = transducer;
                transducer.Calibration = calibration;
            }
            return storage.Save();
        }

        public bool ExportCalibration(ITransducer transducer, string path = null)
        {
            if (transducer?.Calibration == null)
                return false;
            path ??= AskSavePath();
            if (path == null)
                return false;
            transducer.Calibration.Export(path);
            return true;
        }

        public void SaveCalibration(ITransducerCalibration calibration) => calibration.Save(CalibrationStorage);

        public void DeleteCalibration(ITransducerCalibration calibration)
        {
            var storage = CalibrationStorage;
            if (storage == null || storage.IsReadOnly)
                return;
            storage.Remove(calibration.TransducerId);
            storage.Save();
        }

        private static string AskOpenPath() => AskPath(new OpenFileDialog { CheckFileExists = true });

        private static string AskSavePath() => AskPath(new SaveFileDialog());

        private static string AskPath(FileDialog dialog)
        {
            dialog.DefaultExt = CalibrationFileExtension;
            dialog.Filter = $"*{CalibrationFileExtension}|*{CalibrationFileExtension}";
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
