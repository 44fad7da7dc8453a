/*
 * A side panel entry that pairs an icon element with a panel element and forwards its IsActive
 * state to the panel's data context when that context implements IActivable. The parameterless
 * constructor leaves Icon and Panel null.
 */
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using System.Windows;

namespace Modules.BaseModule.ViewModels.Common
{
	public class BaseSidePanel : PropertyChangeHelper, ISidePanel
	{
		private bool m_isActive;

		public BaseSidePanel()
		{
		}

		public BaseSidePanel(UIElement icon, UIElement panel, bool needsKeyboardInput = false)
		{
			Icon = icon;
			Panel = panel;
			NeedsKeyboardInput = needsKeyboardInput;
		}

		public string Tag { get; set; }

		public virtual UIElement Icon { get; }

		public virtual UIElement Panel { get; }

		public virtual bool IsActive
		{
			get { return m_isActive; }
			set
			{
				if (m_isActive != value)
				{
					m_isActive = value;
					// Forwarded before the change notification, so listeners see the panel already
					// switched; if the panel has no IActivable data context, only this flag
					// changes.
					if (Panel is FrameworkElement fe && fe.DataContext is IActivable activable)
					{
						activable.IsActive = m_isActive;
					}

					OnPropertyChanged(nameof(IsActive));
				}
			}
		}

		public virtual bool NeedsKeyboardInput { get; }
	}
}
