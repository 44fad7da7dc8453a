/*
 * A confirmation dialog for clearing test data, with an optional "clear all" choice. The
 * constructor swaps the default buttons for Cancel and OK, and Close turns an OK into
 * ButtonType.ClearAll when ClearAll is set, so callers read the choice from the returned button
 * type. GenerateView builds a ClearTestDataDialogView bound to this instance.
 */
using System.Windows;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Common.Icons;
using Modules.BaseModule.Views.Common;
using static Common.SuiteTools.SuiteProps;

namespace Common.Data.Common
{
    public class ClearTestDataDialogViewModel : BaseDialogViewModel
    {

        private bool m_showClearAll;
        public bool ShowClearAll
        {
            get => m_showClearAll;
            set => SetProperty(value, ref m_showClearAll);
        }

        private bool m_clearAll;
        public bool ClearAll
        {
            get => m_clearAll;
            set => SetProperty(value, ref m_clearAll);
        }

        public ClearTestDataDialogViewModel(bool showClearAll, string title = null)
        {
            // Set through the field, so no property change is raised during construction.
            m_showClearAll = showClearAll;
            Title = ResourceString("Clear_data");
            Icon = new GarbageCanIcon();
            // Cleared first so that Cancel and OK are the only buttons, in that order.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Cancel));
            Buttons.Add(new DialogButton(ButtonType.OK));
        }

        public override void Close(ButtonType buttonType = ButtonType.None)
        {
            if (buttonType.IsOK())
                base.Close(ClearAll ? ButtonType.ClearAll : buttonType);
            else
                base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView() => new ClearTestDataDialogView(this);
    }
}
