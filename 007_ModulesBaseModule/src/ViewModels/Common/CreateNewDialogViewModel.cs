/*
 * Dialog for entering a name for a new item, optionally based on an item picked from a collection.
 * On every change of Name the New button is enabled or disabled by the checkName delegate. Closing
 * with New runs the optional okAction before the base close. Other buttons close without it.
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
	public class CreateNewDialogViewModel<T> : BaseDialogViewModel
	{
		private readonly IObservableCollection<T> m_basedOnCollection;
		private string m_name;
		private T m_basedOn;
		private readonly Func<string, bool> m_checkName;
		private readonly Action m_okAction;
		private readonly DialogButton m_okButton;

		public CreateNewDialogViewModel(Func<string, bool> checkName,
			IObservableCollection<T> basedOnCollection = null, Action okAction = null)
		{
			m_checkName = checkName;
			m_okAction = okAction;
			m_basedOnCollection = basedOnCollection;

			m_title = Resources.New;
			m_icon = new NewIcon();
			// Afterwards the dialog offers exactly New, then Cancel.
			m_buttons.Clear();
			m_okButton = new DialogButton(ButtonType.New);
			m_buttons = new List<DialogButton>
			{
				m_okButton,
				new DialogButton(ButtonType.Cancel)
			};
		}

		public override void Close(ButtonType buttonType = ButtonType.Close)
		{
			// okAction runs only for New and before the base close; Cancel or a plain close skips
			// it.
			if (buttonType == ButtonType.New) m_okAction?.Invoke();
			base.Close(buttonType);
		}

		public IObservableCollection<T> BasedOnCollection => m_basedOnCollection;

		public T BasedOn
		{
			get { return m_basedOn; }
			set { SetProperty(value, ref m_basedOn); }
		}

		public string Name
		{
			get { return m_name; }
			set
			{
				// checkName is called on every real change of Name; until the first change the New
				// button keeps the state DialogButton gives it.
				if (SetProperty(value, ref m_name))
				{
					m_okButton.IsEnabled = m_checkName(m_name);
				}
			}
		}

		protected override FrameworkElement GenerateView()
		{
			return new CreateNewDialogView(this);
		}
	}
}
