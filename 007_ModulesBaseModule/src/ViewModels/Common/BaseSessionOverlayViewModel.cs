/*
 * Represents one earlier session as an overlay whose curves can be shown permanently through
 * IsShown or briefly previewed through IsPreview. IsVisible is derived from both flags, and
 * preview also drives IsHighlighted. Subclasses build m_legends in UpdateCurves, which runs at
 * construction and again when the session collection is reset. OverrideColor pushes one color into
 * every legend's curve. Dispose detaches from the session's change events.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Media;

namespace Modules.BaseModule.ViewModels.Common
{
	public abstract class BaseSessionOverlayViewModel : PropertyChangeHelper, IDisposable
	{
		protected readonly ISession m_session;
		protected readonly TestId m_testId;

		protected bool m_isShown;
		protected bool m_isPreview;
		protected bool m_isVisible;
		protected bool m_isHighlighted;
		protected readonly List<BaseLegendViewModel> m_legends = new List<BaseLegendViewModel>();
		protected Color? m_overrideColor;
		protected bool m_copyToCurrentVisible = true;

		public BaseSessionOverlayViewModel(ISession session, TestId testId, Action<ISession> copyToCurrent)
		{
			m_session = session;
			m_testId = testId;
			// Runs inside the base constructor, before any subclass constructor body, so
			// UpdateCurves cannot rely on fields that a subclass sets there.
			UpdateCurves();

			// Without a callback the copy control is hidden and CopyToCurrentCommand stays null.
			if (copyToCurrent == null)
			{
				CopyToCurrentVisible = false;
			}
			else
			{
				CopyToCurrentCommand = new ManualCommand(() => copyToCurrent(m_session));
			}

			((INotifyCollectionChanged)m_session).CollectionChanged += OnSessionCollectionChanged;
		}

		private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs agrs)
		{
			// Only a Reset rebuilds the curves; single adds or removals are ignored.
			if (agrs.Action == NotifyCollectionChangedAction.Reset)
			{
				UpdateCurves();
				OnPropertyChanged(nameof(Legends));
			}
		}

		protected abstract void UpdateCurves();

		/// <summary>
		/// Formatted with the current culture's short date and short time patterns.
		/// </summary>
		public string Title => m_session.CreationDate.ToShortDateString() + " " + m_session.CreationDate.ToShortTimeString();

		public bool IsShown
		{
			get { return m_isShown; }
			set
			{
				if (SetProperty(value, ref m_isShown))
				{
					// Visible if either flag is set: ending a preview of a shown session keeps it
					// visible.
					IsVisible = m_isShown || m_isPreview;
				}
			}
		}

		public bool IsPreview
		{
			get { return m_isPreview; }
			set
			{
				if (SetProperty(value, ref m_isPreview))
				{
					// Highlighting follows the preview alone; IsShown never highlights.
					if (m_isPreview)
					{
						IsVisible = m_isShown || m_isPreview;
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

		public bool CopyToCurrentVisible
		{
			get { return m_copyToCurrentVisible; }
			set { SetProperty(value, ref m_copyToCurrentVisible); }
		}

		public IEnumerable<BaseLegendViewModel> Legends => m_legends;

		public Color? OverrideColor
		{
			get { return m_overrideColor; }
			set
			{
				// Skips equal values, so no curve is touched and no notification is raised.
				if (m_overrideColor == value) return;
				m_overrideColor = value;
				foreach (var legend in m_legends)
				{
					legend.CurveViewModel.Color = m_overrideColor;
				}
				OnPropertyChanged(nameof(OverrideColor));
			}
		}

		/// <summary>
		/// Callback form for views that pass a flag plus a sender; the second argument is ignored.
		/// </summary>
		public Action<bool, object> PreviewSession => (isPreview, _) => IsPreview = isPreview;

		public ICommand CopyToCurrentCommand { get; }

		public virtual void Dispose()
		{
			if (m_session is INotifyCollectionChanged overrideSession)
			{
				overrideSession.CollectionChanged -= OnSessionCollectionChanged;
			}
		}
	}
}
