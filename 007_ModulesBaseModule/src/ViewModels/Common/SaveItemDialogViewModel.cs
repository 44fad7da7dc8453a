/*
 * Dialog for naming an item to save, optionally offering existing items. Picking an item copies
 * its ToString text into Name. Each change of Name refreshes the Save button, which asks the
 * optional validator; with no validator any name is accepted, null included.
 */
using Common.Icons;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.Views.Common;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Modules.BaseModule.ViewModels.Common
{
	public class SaveItemDialogViewModel<T> : BaseDialogViewModel
	{
		private readonly IObservableCollection<T> m_availableItems;
		private T m_item;
		private string m_name;
		private readonly DialogButton m_okButton;
		private readonly Func<string, bool> m_nameValidator;

		public SaveItemDialogViewModel(Func<string, bool> nameValidator = null, IObservableCollection<T> availableItems = null)
		{
			m_nameValidator = nameValidator;
			m_availableItems = availableItems;
			m_title = Resources.Save;
			m_icon = new SaveToFileIcon();

			// The Save button reads IsValidName when it is updated, so its state follows Name.
			m_okButton = new DialogButton(ButtonType.Save, () => IsValidName);

			m_buttons.Clear();
			m_buttons = new List<DialogButton>
			{
				m_okButton,
				new DialogButton(ButtonType.Cancel)
			};
		}

		public override void Close(ButtonType buttonType = ButtonType.Close)
		{
			base.Close(buttonType);
		}

		public IObservableCollection<T> AvailableItems => m_availableItems;

		public T SelectedItem
		{
			get { return m_item; }
			set
			{
				// Selecting null keeps the name typed so far.
				if (SetProperty(value, ref m_item) && m_item != null)
				{
					Name = m_item.ToString();
				}
			}
		}

		/// <summary>
		/// Example: with no validator this is true even for an empty name; with one, its answer for
		/// the current name decides.
		/// </summary>
		private bool IsValidName => m_nameValidator == null || m_nameValidator.Invoke(m_name);

		public string Name
		{
			get { return m_name; }
			set
			{
				if (SetProperty(value, ref m_name))
				{
					// Re-evaluates the Save button against the new name.
					m_okButton.Update();
				}
			}
		}

		protected override FrameworkElement GenerateView()
		{
			return new SaveItemDialogView(this);
		}
	}
}
