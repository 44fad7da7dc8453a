/*
 * View model for a save-confirmation dialog. It sets a localized title and the message text, shows
 * a save icon, and swaps the default buttons for three of its own: yes-and-new, no and cancel. A
 * second constructor picks the message resource by askUnsaved and passes on to the first.
 * ShowNewSession and NewSession are bindable flags, and GenerateView builds a
 * SaveSessionDialogView bound to this instance.
 */
using System.Windows;
using Common.Data.Common.Views;
using Common.Icons;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;

namespace Common.Data.Common
{
    public class SaveSessionDialogViewModel : BaseDialogViewModel
    {
        private string m_text;
        private bool m_showNewSession;
        private bool m_newSession;

        public SaveSessionDialogViewModel(string text, bool showNewSession, string title = null)
        {
            // Assigned to the field directly, so no change notification is raised during
            // construction.
            m_showNewSession = showNewSession;
            // With title "Left" the result is the localized Save_Data string followed by ": Left";
            // a null or empty title adds no suffix.
            Title = SuiteProps.ResourceString("Save_Data") + (!string.IsNullOrEmpty(title) ? ": " + title : string.Empty);
            Text = text;
            Icon = new SaveIcon();
            // The base class's buttons are removed so only the three below are shown.
            Buttons.Clear();

            // buttons
            Buttons.Add(new DialogButton(ButtonType.YesOkAndNew));
            Buttons.Add(new DialogButton(ButtonType.OkNo));
            Buttons.Add(new DialogButton(ButtonType.CancelClose));
        }

        public SaveSessionDialogViewModel(bool askUnsaved, bool showNewSession, string title = null)
            : this(SuiteProps.ResourceString(askUnsaved ? "Save_Data_Unsaved_Question" : "Save_Data_Question"), showNewSession, title)
        {
        }

        #region properties

        /// <summary>Text to show to user
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { SetProperty(value, ref m_text); }
        }

        /// <summary>Specifies whether "New" button and message regarding new data should be shown
        /// </summary>
        public bool ShowNewSession
        {
            get { return m_showNewSession; }
            set { SetProperty(value, ref m_showNewSession); }
        }

        /// <summary>Specifies whether "New" button was clicked
        /// </summary>
        public bool NewSession
        {
            get { return m_newSession; }
            set { SetProperty(value, ref m_newSession); }
        }

        #endregion

        protected override FrameworkElement GenerateView()
        {
            return new SaveSessionDialogView(this);
        }
    }
}
