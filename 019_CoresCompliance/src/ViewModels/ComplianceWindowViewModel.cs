/*
 * Backs the compliance window and keeps one ComplianceEvent for each category that currently has
 * infractions. The constructor subscribes to the controller's ComplianceNotification and wraps the
 * controller in a ComplianceViewModel. WindowsType names ComplianceWindowView as the window to
 * show.
 */
using Cores.Compliance.Aud;
using Cores.Compliance.Views;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Linq;

namespace Cores.Compliance.ViewModels
{
    public class ComplianceWindowViewModel : BaseViewModel, IWindowViewModel
    {
        #region Members
        private ComplianceViewModel m_complianceViewModel;
        private ObservableElementDictionary<ComplianceEvent.Categories, ComplianceEvent> m_infractions = new ObservableElementDictionary<ComplianceEvent.Categories, ComplianceEvent>();
        #endregion

        #region Constructors
        public ComplianceWindowViewModel(AudComplianceControl audComplianceControl)
        {
            // Removing the handler before adding it keeps a single subscription for this instance.
            audComplianceControl.ComplianceNotification -= OnComplianceIssue;
            audComplianceControl.ComplianceNotification += OnComplianceIssue;
            ComplianceViewModel = new ComplianceViewModel(audComplianceControl);
        }
        #endregion

        #region Properties
        public ComplianceViewModel ComplianceViewModel
        {
            get => m_complianceViewModel;
            set => SetProperty(value, ref m_complianceViewModel);
        }

        public ObservableElementDictionary<ComplianceEvent.Categories, ComplianceEvent> Infractions
        {
            get => m_infractions;
            set => SetProperty(value, ref m_infractions);
        }

        public Type WindowsType => typeof(ComplianceWindowView);
        #endregion

        #region Methods
        /// <summary>
        /// A newer event replaces an older one of the same category. Example: an
        /// ExcessiveUseOfSkipSRT event with two infractions adds that entry, and a later
        /// ExcessiveUseOfSkipSRT event with none removes it.
        /// </summary>
        private void OnComplianceIssue(ComplianceEvent complianceEvent)
        {
            if (complianceEvent.Infractions.Any())
                Infractions[complianceEvent.Category] = complianceEvent;
            else
                Infractions.Remove(complianceEvent.Category);
        }
        #endregion
    }
}
