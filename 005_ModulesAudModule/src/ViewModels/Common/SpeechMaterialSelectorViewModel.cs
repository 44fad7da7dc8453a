/*
 * Dialog model for choosing a speech material on behalf of an owning SpeechMaterialViewModel. The
 * owner copies its current material into SelectedSpeechMaterial before showing the dialog. The
 * dialog edits only its own copy, and Close writes that copy back to the owner only for OK, so
 * Cancel leaves the owner unchanged. The constructor sets the OK and Cancel buttons, the title and
 * the icon.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common.Icons;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudModule.Views.Common;
// ReSharper disable MemberCanBePrivate.Global

// ReSharper disable once CheckNamespace

namespace Modules.AudModule.ViewModels.Common
{
    public class SpeechMaterialSelectorViewModel : BaseDialogViewModel
    {
        #region fields

        private readonly SpeechMaterialViewModel m_speechMaterialViewModel;
        private ISpeechMaterial m_selectedSpeechMaterial;

        #endregion

        #region constructors

        public SpeechMaterialSelectorViewModel(SpeechMaterialViewModel speechMaterialViewModel)
        {
	        m_speechMaterialViewModel = speechMaterialViewModel;
            m_buttons = new List<DialogButton> {
                new DialogButton(ButtonType.Ok),
                new DialogButton(ButtonType.Cancel)};
			m_title = Resources.SpeechMaterials_Title;
			m_icon = new CdIcon();
        }
        #endregion

        #region Abstract Method Implementatio

        protected override FrameworkElement GenerateView()
        {
            // The view binds to this instance through DataContext.
            return new SpeechMaterialSelectorView { DataContext = this };
        }

        #endregion

        #region public properties

        public ISpeechMaterial SelectedSpeechMaterial
        {
	        get => m_selectedSpeechMaterial;
	        set
	        {
		        // Equals lets an equal value skip both the assignment and the change notification.
		        if (Equals(value, m_selectedSpeechMaterial))
			        return;
		        m_selectedSpeechMaterial = value;
		        OnPropertyChanged();
	        }
        }

		#endregion

        #region overrides

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            if (buttonType == ButtonType.Ok)
            {
                // Assigning the owner's property rebuilds its word lists and records the material
                // name in the settings.
                m_speechMaterialViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
            }
            base.Close(buttonType);
        }

        #endregion

        #region ICommands

        /// <summary>
        /// A new command object is built on every read; running it closes the dialog exactly as OK
        /// would, so the selection is written back.
        /// </summary>
        public ICommand SelectAndCloseCommand => new Command(() => { Close(ButtonType.Ok); });

        #endregion

		public SpeechMaterialViewModel SpeechMaterialViewModel => m_speechMaterialViewModel;
	}
}
