/*
 * Builds overlays of earlier sessions of one module and test for the selected client, and keeps a
 * shared curve collection in step with the overlays that are visible. LoadSessions creates the
 * overlay view models lazily, when the controller becomes active or a session is toggled. Setting
 * a new DataSet discards the list and reloads it only while the controller is active. Each overlay
 * gets a color from a six-color cycle. Its property changes add, remove or highlight its legends'
 * curves in OverlayCurveViewModels. Subclasses supply the concrete overlay through
 * CreateSessionOverlayViewModel.
 */
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.Views.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Modules.BaseModule.ViewModels.Common
{
	public abstract class BaseSessionOverlayController : PropertyChangeHelper, IDisposable
	{
		private bool isActive = false;

		public bool IsActive
		{
			get { return isActive; }
			set
			{
				// Loads only when the value changes to true; switching off keeps the loaded list,
				// so reactivating reuses it without a new query.
				if (SetProperty(value, ref isActive) && IsActive)
				{
					LoadSessions();
				}
			}
		}

		protected readonly ModuleId m_moduleId;
		protected readonly TestId m_testId;
		protected readonly IModuleController m_moduleController;
		protected readonly AudSettings m_audSettings;

		/// <summary>
		/// Colors go to sessions in order, newest first; with eight sessions the seventh and eighth
		/// reuse the first two colors.
		/// </summary>
		protected readonly List<Color> m_overlayColors = new List<Color>(6)
		{
			Colors.LightSeaGreen,
			Colors.DarkSalmon,
			Colors.LightCoral,
			Colors.CornflowerBlue,
			Colors.MediumTurquoise,
			Colors.Peru
		};

		protected readonly IObservableCollection<ICurveViewModel> m_overlayCurveViewModels = new AsyncObservableCollection<ICurveViewModel>();

		/// <summary>
		/// Null means "not loaded yet"; LoadSessions fills it once, and UpdateSessions and Dispose
		/// reset it to null.
		/// </summary>
		protected IList<BaseSessionOverlayViewModel> m_overlaySessionViewModels;
		public IList<BaseSessionOverlayViewModel> OverlaySessionViewModels => m_overlaySessionViewModels;

		public IObservableCollection<ICurveViewModel> OverlayCurveViewModels => m_overlayCurveViewModels;

		public AudSettings AudSettings => m_audSettings;

		public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

		protected IDataSet m_dataSet;

		public IDataSet DataSet
		{
			get { return m_dataSet; }
			set
			{
				if (SetProperty(value, ref m_dataSet))
				{
					UpdateSessions();
				}
			}
		}

		public BaseSessionOverlayController(ModuleId moduleId, TestId testId, IModuleController moduleController)
		{
			m_moduleId = moduleId;
			m_testId = testId;
			m_moduleController = moduleController;
			m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
		}

		public void ToggleSession(int index)
		{
			// Loading first makes sure the index refers to a built list; an index at or past the
			// end, such as 3 with three sessions, changes nothing.
			LoadSessions();

			if (m_overlaySessionViewModels.Count > index)
			{
				m_overlaySessionViewModels[index].IsShown = !m_overlaySessionViewModels[index].IsShown;
			}
		}

		private void UpdateSessions()
		{
			// Removes the curves of the old overlays before the list is dropped, so no stale
			// curves stay drawn.
			m_overlayCurveViewModels?.Clear();

			m_overlaySessionViewModels = null;

			if (!IsActive)
			{
				return;
			}

			LoadSessions();
		}

		private void LoadSessions()
		{
			// The lock makes the null check and the assignment of the empty list one step, so
			// concurrent callers cannot both build the list; a second caller returns at once, even
			// while the first is still filling it.
			lock (this)
			{
				if (m_overlaySessionViewModels != null)
				{
					// Already loaded
					return;
				}

				m_overlaySessionViewModels = new List<BaseSessionOverlayViewModel>();
			}

			m_overlayCurveViewModels.Clear();

			// With no selected client the empty list stays assigned, so later calls return early
			// until UpdateSessions resets it.
			if (m_moduleController.Database.SelectedClient == null)
			{
				return;
			}

			var overlayColorIndex = 0;
			// Without a current session of this module every earlier session is listed.
			var currentSession = m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == m_moduleId);

			try
			{
				// Takes the sessions of this module, other than the current one, that hold data of
				// this test, newest first.
				foreach (var session in m_moduleController.Database.SelectedClient.Sessions
							.Where(s => s.ModuleId == m_moduleId && s != currentSession && s.Any(d => d.TestId == m_testId))
							.OrderByDescending(n => n.CreationDate))
				{
					var overlaySessionViewModel = CreateSessionOverlayViewModel(session, m_testId);
					overlaySessionViewModel.OverrideColor = m_overlayColors[overlayColorIndex];
					overlaySessionViewModel.PropertyChanged += OnOverlaySessionViewModelPropertyChanged;
					m_overlaySessionViewModels.Add(overlaySessionViewModel);
					// Wraps the color index, e.g. after index 5 it returns to 0 because the count
					// is 6.
					overlayColorIndex = (overlayColorIndex + 1) % m_overlayColors.Count;
				}
			}
			catch (Exception e)
			{
				// A failure part way keeps the overlays added so far and shows the message to the
				// user.
				ErrorLogger.Log("LoadOverlaySession", e);
				SuiteProps.WarningMessageBox(e.Message);
			}

			// Raised after every fill, including an empty or partial one, so bindings pick up the
			// new list.
			OnPropertyChanged(nameof(OverlaySessionViewModels));
		}

		protected abstract BaseSessionOverlayViewModel CreateSessionOverlayViewModel(ISession session, TestId testId);

		/// <summary>
		/// Mirrors a session's IsVisible into membership of its curves in the shared collection,
		/// and its IsHighlighted into each of its curves.
		/// </summary>
		private void OnOverlaySessionViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (sender is BaseSessionOverlayViewModel session)
			{
				switch (args.PropertyName)
				{
					case nameof(BaseSessionOverlayViewModel.IsVisible):
						if (session.IsVisible)
						{
							foreach (var legend in session.Legends)
							{
								m_overlayCurveViewModels.Add(legend.CurveViewModel);
							}

							break;
						}

						foreach (var legend in session.Legends)
						{
							m_overlayCurveViewModels.Remove(legend.CurveViewModel);
						}

						break;

					case nameof(BaseSessionOverlayViewModel.IsHighlighted):
						foreach (var legend in session.Legends)
						{
							legend.CurveViewModel.IsHighlighted = session.IsHighlighted;
						}
						break;
				}
			}
		}

		public virtual void Dispose()
		{
			// Disposing each overlay unsubscribes it from its session's collection events.
			if (m_overlaySessionViewModels != null)
			{
				foreach (var model in m_overlaySessionViewModels)
				{
					model.Dispose();
				}

				m_overlaySessionViewModels = null;
			}
		}
	}
}
