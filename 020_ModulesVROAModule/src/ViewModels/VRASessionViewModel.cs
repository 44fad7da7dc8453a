#region Using statements
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AudiogramCurveViewModel = Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram.AudiogramCurveViewModel;
using Seldavex.MvvmTools.Commands;

#endregion

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// One past session as a selectable entry: its curves start grey and can be recoloured, shown
    /// or previewed on the chart.
    /// </summary>
    public class VRASessionViewModel : PropertyChangeHelper, INotifyPropertyChanged
    {
        #region Constructors

        private readonly ISession m_session;
        private readonly Common.Config.TestSettings.Aud.AudSettings m_audSettings;
        private readonly TestId m_testId;


        private List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();
        
        private bool m_isShown;

        private bool m_isPreview;
        private bool m_isVisible;
        private bool m_isHighlighted;

        private Color? m_overrideColor;





        internal VRASessionViewModel(ISession session, TestId testId, Common.Config.TestSettings.Aud.AudSettings audSettings, Action<ISession> viewLog = null)
        {
            m_session = session;
            m_audSettings = audSettings;
            m_testId = testId;

            FillCurves();
            // The log command exists only for VROA entries given a log callback; otherwise it
            // stays null, and bindings to it get nothing to run.
            if (testId == TestId.VROA && viewLog != null)
            {
                ViewLogCommand = new ManualCommand(() => { viewLog(m_session); });
            }
            // The handler keeps this view model alive as long as the session, since it is never
            // unsubscribed here.
            m_session.CollectionChanged += OnSessionCollectionChanged;
        }

        private void FillCurves()
        {
            // Only data sets of this entry's test are turned into curves, and among them only
            // audiometry data sets; anything else is skipped.
            IEnumerable<IDataSet> values = m_session.Where(d => d.TestId == m_testId);
            foreach (IDataSet d in values)
            {
                AudiometryDataSet a = d as AudiometryDataSet;
                if (a != null)
                {
                    foreach (AudiometryCurveData curveData in a)
                    {
                        // Every curve starts grey unless an override colour is set at the time of
                        // a rebuild.
                        m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curveData, m_audSettings) { Color = m_overrideColor ?? Colors.Gray }));
                    }
                }
            }
        }

        private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs agrs)
        {
            if (agrs.Action == NotifyCollectionChangedAction.Reset)
            {
                // Only a Reset rebuilds the list; adds, removes and replacements on the session
                // are ignored, so the curves can lag behind the data until the next Reset.
                m_curves = new List<AudiogramLegendViewModel>();
                FillCurves();
                // A new list instance replaces the old one, so a changed notification for Curves is raised
                // to make bindings re-read it.
                OnPropertyChanged(nameof(Curves));
            }
        }

        #endregion
        #region Public properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return m_session.ToString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is shown; otherwise, <c>false</c>.
        /// </value>
        public bool IsShown
        {
            get { return m_isShown; }
            set
            {
                if (SetProperty(value, ref m_isShown))
                {
                    // Visible whenever the entry is either shown or previewed, so ending a preview
                    // leaves a shown entry on the chart.
                    IsVisible = m_isShown || m_isPreview;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is preview.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is preview; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreview
        {
            get { return m_isPreview; }
            set
            {
                if (SetProperty(value, ref m_isPreview))
                {
                    if (m_isPreview)
                    {
                        IsVisible = m_isShown || m_isPreview;
                        // Previewing highlights the curves; ending the preview removes the
                        // highlight even when the entry stays shown.
                        IsHighlighted = true;
                    }
                    else
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the preview action.
        /// </summary>
        /// <value>
        /// The preview action.
        /// </value>
        public Action<bool> PreviewSession
        {
            get
            {
                // A new delegate is returned on each read, so two reads never compare as the same
                // instance.
                return (isPreview) => { IsPreview = isPreview; };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible
        {
            get { return m_isVisible; }
            set { SetProperty(value, ref m_isVisible); }
        }

        public bool IsHighlighted
        {
            get { return m_isHighlighted; }
            set { SetProperty(value, ref m_isHighlighted); }
        }
        /// <summary>
        /// Gets the curves.
        /// </summary>
        /// <value>
        /// The curves.
        /// </value>
        public IEnumerable<AudiogramLegendViewModel> Curves
        {
            get { return m_curves; }
        }

        /// <summary>
        /// Gets or sets the color of the override.
        /// </summary>
        /// <value>
        /// The color of the override.
        /// </value>
        public Color? OverrideColor
        {
            get { return m_overrideColor; }
            set
            {
                // Skipping an equal value avoids recolouring every curve and raising a change for
                // nothing.
                if (m_overrideColor == value)
                {
                    return;
                }
                m_overrideColor = value;
                foreach (AudiogramLegendViewModel curve in m_curves)
                {
                    // A null override is passed straight to every curve, so clearing the override
                    // does not restore the initial grey.
                    curve.AudiogramCurveViewModel.Color = m_overrideColor;
                }
                OnPropertyChanged(nameof(OverrideColor));
            }
        }

        public ICommand ViewLogCommand { get; }
        #endregion
    }
}
