/*
 * Dialog that lists available items so the user can pick one to load, with a Delete button when a
 * delete command is given. The selection drives the controls: the Load button and SelectCommand
 * need a non-null SelectedItem. The Delete button is updated with the selected item. The first
 * available item is preselected. When the Delete button's command runs, the selection is cleared
 * first and the previously selected item is passed as its parameter.
 */
using Common.Icons;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.Views.Common;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Modules.BaseModule.ViewModels.Common
{
	public class LoadItemDialogViewModel<T> : BaseDialogViewModel
	{
		private readonly IObservableCollection<T> m_availableItems;
		private ICommand m_deleteCommand;
		private T m_item;

		private readonly DialogButton m_okButton;
		private readonly DialogButton m_deleteButton;

		public LoadItemDialogViewModel(IObservableCollection<T> availableItems, ICommand deleteCommand = null)
		{
			m_availableItems = availableItems;
			m_deleteCommand = deleteCommand;
			m_title = Resources.Load;
			m_icon = new LoadFromFileIcon();
			m_buttons.Clear();
			// Buttons appear in the order Load, Delete if present, Cancel; Load asks CanSelect for
			// its state.
			m_buttons.Add(m_okButton = new DialogButton(ButtonType.Load, () => CanSelect));
			if (deleteCommand != null)
			{
				m_buttons.Add(m_deleteButton = new DialogButton(ButtonType.Delete, deleteCommand));
			}

			m_buttons.Add(new DialogButton(ButtonType.Cancel));

			// Selecting through the command closes the dialog with ButtonType.New.
			SelectCommand = new Command(() => Close(ButtonType.New), () => CanSelect);
			if (availableItems != null)
			{
				// A null collection leaves no selection, so Load starts disabled.
				SelectedItem = availableItems.FirstOrDefault();
			}
		}

		protected override void ExecuteCommand(ICommand command, object parameter)
		{
			if (m_deleteButton != null && command == m_deleteButton.Command)
			{
				// Example: with item A selected, Delete clears the selection, which disables the
				// buttons, and the command still receives A.
				var backupSelectedItem = SelectedItem;
				SelectedItem = default;
				base.ExecuteCommand(command, backupSelectedItem);
			}
			else
			{
				base.ExecuteCommand(command, parameter);
			}
		}

		public override void Close(ButtonType buttonType = ButtonType.Close)
		{
			base.Close(buttonType);
		}

		public bool CanSelect => m_item != null;

		public bool CanDelete => m_deleteCommand != null && CanSelect;

		public IObservableCollection<T> AvailableItems => m_availableItems;

		public T SelectedItem
		{
			get { return m_item; }
			set
			{
				if (SetProperty(value, ref m_item))
				{
					// Every control that depends on the selection is refreshed here; the Delete
					// button also receives the new item as its parameter.
					m_okButton.Update();
					m_deleteButton?.Update(SelectedItem);
					SelectCommand.Update();
					OnPropertyChanged(nameof(CanSelect));
				}
			}
		}

		public Command SelectCommand { get; }

		protected override FrameworkElement GenerateView()
		{
			return new LoadItemDialogView(this);
		}
	}
}
