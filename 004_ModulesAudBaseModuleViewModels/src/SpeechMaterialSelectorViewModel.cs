/*
 * Dialog with Select and Cancel buttons that lets the user pick a speech material and, on Select,
 * writes the choice back into the SpeechMaterialViewModel that owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Icons;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudModule.Views.AudCommon;

namespace Modules.AudBaseModule.ViewModels
{
	public class SpeechMaterialSelectorViewModel : BaseDialogViewModel
	{
		#region Private Fields

		private readonly SpeechMaterialViewModel m_speechMaterialViewModel;
		private ISpeechMaterial m_selectedSpeechMaterial;

		#endregion

		public SpeechMaterialSelectorViewModel(SpeechMaterialViewModel speechMaterialViewModel)
		{
			m_speechMaterialViewModel = speechMaterialViewModel;
			m_buttons = new List<DialogButton> { new DialogButton(ButtonType.Select), new DialogButton(ButtonType.Cancel) };
			m_title = Resources.SpeechMaterials_Title;
			m_icon = new CdIcon();
		}

		#region Overridden members

		protected override FrameworkElement GenerateView()
		{
			return new SpeechMaterialSelectorView { DataContext = this };
		}

		#endregion

		#region Public Properties

		public ISpeechMaterial SelectedSpeechMaterial
		{
			get { return m_selectedSpeechMaterial; }
			set { SetProperty(value, ref m_selectedSpeechMaterial); }
		}

		/// <summary>
		/// Select pushes the pick into the owning view model before closing; if that assignment
		/// throws, for example for a material whose schema is newer than supported, the message is
		/// shown as a warning and the dialog stays open.
		/// </summary>
		public override void Close(ButtonType buttonType = ButtonType.Close)
		{
			if (buttonType == ButtonType.Select)
			{
				try
				{
					m_speechMaterialViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
				}
				catch (Exception ex)
				{
					SuiteProps.WarningMessageBox(ex.Message);
					return;
				}
			}

			base.Close(buttonType);
		}

		/// <summary>
		/// Each read builds a new command that runs the same Close(Select) path as the Select
		/// button.
		/// </summary>
		public ICommand SelectAndCloseCommand
		{
			get
			{
				return new Command(() =>
				{
					Close(ButtonType.Select);
				});
			}
		}

		public SpeechMaterialViewModel SpeechMaterialViewModel
		{
			get { return m_speechMaterialViewModel; }
		}

		#endregion
	}
}
