using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// The audiogram graph of one ear (or of both): the data view model's curves of that ear, and
    /// the points the user sets or deletes on it, handed to the store view model.
    /// </summary>
    public class AudiogramGraphViewModel : PropertyChangeHelper
    {
        public AudiogramGraphViewModel(Earside earside, IAudiometryDataViewModel dataViewModel, INotifyPropertyChanged testViewModel,
                                       IAudiometryStoreViewModel storeViewModel, bool isReadOnly = false)
        {
            Earside = earside;
            DataViewModel = dataViewModel;
            TestViewModel = testViewModel;
            StoreViewModel = storeViewModel;
            IsReadOnly = isReadOnly;
            Curves = new FilteredObservableCollection<AudiogramCurveViewModel>(dataViewModel.AudiogramCurveViewModels,
                                                                              curve => earside.Includes(curve.AudiometryCurveData.Earside));
        }

        public Earside Earside { get; }

        public IAudiometryDataViewModel DataViewModel { get; }

        /// <summary>The running test whose state the graph shows; null for none.</summary>
        public INotifyPropertyChanged TestViewModel { get; }

        public IAudiometryStoreViewModel StoreViewModel { get; }

        /// <summary>A read-only graph stores and deletes no points.</summary>
        public bool IsReadOnly { get; }

        private Brush m_signalIndicatorBrush;

        /// <summary>Marks the graph while a signal is presented (null: no mark).</summary>
        public Brush SignalIndicatorBrush
        {
            get => m_signalIndicatorBrush;
            set => SetProperty(value, ref m_signalIndicatorBrush);
        }

        /// <summary>The data view model's curves of this graph's ear (of either ear for both).</summary>
        public IObservableCollection<AudiogramCurveViewModel> Curves { get; }

        public void StorePoint(Point point)
        {
            if (!IsReadOnly)
            {
                StoreViewModel?.StorePoint(point, Earside);
            }
        }

        public void DeletePoint(Point point)
        {
            if (!IsReadOnly && StoreViewModel != null && StoreViewModel.CanDeletePoint(point, Earside))
            {
                StoreViewModel.DeletePoint(point, Earside);
            }
        }
    }
}
