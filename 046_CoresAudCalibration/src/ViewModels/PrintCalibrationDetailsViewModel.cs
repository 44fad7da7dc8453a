/*
 * Builds a print element that puts audiometer transducer calibration results into a print
 * template, either as one selected calibration split into per-earside tables or as a table of all
 * stored calibrations. The constructor reads the stored calibrations from the audio core's
 * transducer manager and wraps each one in a CalibrationDataViewModel. Load takes the calibration
 * selected in CalibrationInfoViewModel.Current, fills the report header, rebuilds the left and
 * right result tables and then creates the view. The static Print registers the type, loads the
 * template, sets the table mode on each matching element and opens a preview or the editor, then
 * unregisters the type even if something throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cores.AudCalibration.Views;
using Cores.Core.Aud;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Standard;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Cores.AudCalibration.ViewModels
{
	/// <summary>
	/// With opt-in serialization, the only members of this class saved with a template are the
	/// three flags marked JsonProperty; the two table-mode flags and InformationDisplay are set at
	/// run time instead.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintCalibrationDetailsViewModel : PrintElementViewModel
	{
		private const string TemplateFileName = "AudCalibrationReport.ptpl";
		private readonly IObservableCollection<CalibrationDataViewModel> m_calibrationDataViewModels;
		/// <summary>
		/// Slot 0 holds the left or first-earphone table and slot 1 the right one. Both start as
		/// null so the indexer and the CalibrationLeft/Right getters work before Load runs.
		/// </summary>
		private readonly IList<CalibrationInfo> m_calInfo = new List<CalibrationInfo> { null, null };
		private readonly ObservableCollection<ITransducerCalibration> m_calibrations;
		private bool m_showAllCalibrationsTable;
		private bool m_showDetails;
		private bool m_showExtraInfo;
		private bool m_showSingleCalibrationTable;

		private bool m_showTitle;
		private ITransducerCalibration m_transducerCalibration;

		public PrintCalibrationDetailsViewModel()
		{
			var tm = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
			var calibrationStorage = tm.CalibrationStorage;
			Hardware = tm.Hardware;
			// If the storage or its list is null, m_calibrations stays null.
			if (calibrationStorage?.Calibrations != null)
			{
				m_calibrations = new ObservableCollection<ITransducerCalibration>(calibrationStorage.Calibrations);
			}

			var configuration = SeldavexServiceProvider.Resolve<IConfiguration>();
			var calibrationSettings = configuration.SettingsManager.GetSetting<Common.Config.Suite.CalibrationSettings>();
			// Each stored calibration is wrapped in a CalibrationDataViewModel built with the same
			// calibration settings.
			m_calibrationDataViewModels = new ConverterObservableCollection<ITransducerCalibration, CalibrationDataViewModel>(m_calibrations,
				calibration => new CalibrationDataViewModel(calibration, calibrationSettings));

			// These are the defaults for a new element; when a template is loaded, its saved
			// ShowTitle, ShowDetails and ShowExtraInfo values are set after construction and
			// replace them.
			m_showTitle = true;
			m_showDetails = true;
			m_showSingleCalibrationTable = true;

			// PrintElementViewModel
			Name = PrintModuleResources.AUDCalibration;
			GroupId = PrintElementGroupId.Aud;
			StatusText = Name;
			HasFontSize = true;
			HasHorizontalAlignment = true;
			HorizontalAlignment = HorizontalAlignment.Center;
		}

		public override double? DefaultHeight => 40;

		public override double? DefaultWidth => 175;

		public CalibrationInfo CalibrationLeft => m_calInfo[0];

		public CalibrationInfo CalibrationRight => m_calInfo[1];

		public TransducerCalibration TransducerCalibration => m_transducerCalibration as TransducerCalibration;

		public IObservableCollection<CalibrationDataViewModel> Calibrations => m_calibrationDataViewModels;

		public IHardware Hardware { get; }

		[JsonIgnore]
		public CalibrationInformationDisplay InformationDisplay { get; set; }

		[JsonIgnore]
		public bool ShowAllCalibrationsTable
		{
			get => m_showAllCalibrationsTable;
			set => SetProperty(value, ref m_showAllCalibrationsTable);
		}

		[JsonProperty]
		public bool ShowExtraInfo
		{
			get => m_showExtraInfo;
			set => SetProperty(value, ref m_showExtraInfo);
		}

		[JsonProperty]
		public bool ShowDetails
		{
			get => m_showDetails;
			set => SetProperty(value, ref m_showDetails);
		}

		[JsonIgnore]
		public bool ShowSingleCalibrationTable
		{
			get => m_showSingleCalibrationTable;
			set => SetProperty(value, ref m_showSingleCalibrationTable);
		}

		[JsonProperty]
		public bool ShowTitle
		{
			get => m_showTitle;
			set => SetProperty(value, ref m_showTitle);
		}

		[JsonIgnore]
		private CalibrationDataViewModel CalibrationDataViewModel => CalibrationInfoViewModel.Current?.SelectedCalibration;

		public override bool Load(bool printing)
		{
			base.Load(printing);

			 // With no selection, m_transducerCalibration keeps its earlier value, which is null
			 // on a new element, so no results are built.
			 if (CalibrationDataViewModel?.Calibration != null)
			{
				m_transducerCalibration = CalibrationDataViewModel.Calibration;
			}
			UpdateCalibrationResults();

			UpdateTableView();

			// Content was just set by UpdateTableView. A load that is not for printing also gets
			// an empty settings panel.
			if (Content != null)
			{
				if (!printing)
				{
					SettingsView = new Common.Print.Views.Standard.EmptyElementSettingsView();
				}

				return true;
			}
			return false;
		}

		private CalibrationInfo BuildCal(IDictionary<SignalType, IDictionary<int, double>> calibrations, string title)
		{
			var list = new List<CalibrationResult>();
			// In all-calibrations mode no per-earside table is built, and a missing earside
			// dictionary also returns null for that slot.
			if (calibrations == null || ShowAllCalibrationsTable)
			{
				return null;
			}
			
			// Ordering by signal type must place Tone before NarrowBand, because NBN offsets are
			// merged into rows already created for the same frequency.
			foreach (var c in calibrations.OrderBy(c => c.Key))
			{
				switch (c.Key)
				{
					case SignalType.Tone:
						foreach (var i in c.Value)
						{
							list.Add(
								new CalibrationResult
								{
									Signal = c.Key,
									Label = i.Key.ToString(),
									Frequency = i.Key,
									Offset = i.Value
								});
						}
						break;
					case SignalType.NarrowBand:
						foreach (var valuePair in c.Value)
						{
							var item = list.FirstOrDefault(f => f.Frequency == valuePair.Key);
							// Example: Tone {250: 1.5, 1000: -0.5} followed by NarrowBand {1000:
							// 2.0, 4000: 1.0} gives two rows. The 1000 row gets NBN 2.0, the 250
							// row has no NBN, and the 4000 value is dropped because no tone row
							// has that frequency.
							if (item == null) continue;
							item.NBN = valuePair.Value;
						}
						break;
					// Every other signal type becomes a single row with its short localized name
					// and the offset of its first entry. Frequency is left unset, and an empty
					// inner dictionary gives an offset of 0.
					default:
						
						list.Add(new CalibrationResult
						{
							Signal = c.Key,
							Label = EnumLocalizationConverter.Convert(c.Key, "short"), //Localization in xaml doesn't work, because the value is a string instead of SignalType
							Offset = c.Value.FirstOrDefault().Value
						});
						break;
				}
			}

			return new CalibrationInfo
			{
				Label = title,
				Result = list
			};
		}

		/// <summary>
		/// Needs m_transducerCalibration to be a TransducerCalibration, because data comes from an
		/// 'as' cast and is dereferenced without a check. It is only called after the hard cast in
		/// UpdateCalibrationResults has succeeded.
		/// </summary>
		void UpdateCalibrationInformation()
		{
			var data = TransducerCalibration;
			if (InformationDisplay == null)
			{
				// The display object is reused across loads, so any field not assigned below keeps
				// its earlier value.
				InformationDisplay = new CalibrationInformationDisplay();
			}
			InformationDisplay.Title = EnumLocalizationConverter.Convert(m_transducerCalibration.Standard)+" Audiometer Calibration Report";
			InformationDisplay.Transducer = data.TransducerId;
			string serialEp1 = data.Transducer.Calibration.GetSerial(Earside.None);
			InformationDisplay.SerialNumber = serialEp1;
			InformationDisplay.CalibrationTime = data.GetTime().ToShortDateString();
			InformationDisplay.DeviceName = data.HardwareId;
			InformationDisplay.DeviceSerial = data.GetDeviceSerial(Earside.None);
			var selectedCalibration = CalibrationDataViewModel;
			// The next calibration date is set only when the selection has ExpirationMonths.
			// AddMonths clamps the day, so the 31st plus one month lands on the last day of a
			// shorter month.
			if (selectedCalibration?.ExpirationMonths != null)
			{
				InformationDisplay.NextCalibration =
					data.GetTime().AddMonths(selectedCalibration.ExpirationMonths.Value).ToShortDateString();
			}

			InformationDisplay.Equipment = data.CalibrationNotes?.Equipment?.ToString();

			InformationDisplay.Operator = data.CalibrationNotes?.Technician?.ToString(true);
		}
		
		private void UpdateCalibrationResults()
		{
			// update result list
			if (m_transducerCalibration != null && !ShowAllCalibrationsTable)
			{
				// This cast to the concrete type is what lets UpdateCalibrationInformation, called
				// next, use its 'as' result safely.
				var cal = ((TransducerCalibration)m_transducerCalibration).Calibrations;

				UpdateCalibrationInformation();

				// A Left or Both entry fills the first slot; if the dictionary holds both keys,
				// whichever comes first in enumeration order is used.
				var ep1Data = cal.FirstOrDefault(e => e.Key == Earside.Left || e.Key == Earside.Both);
				var ep2Data = cal.FirstOrDefault(e => e.Key == Earside.Right);

				// With exactly one earside entry the left table gets no title, so a
				// single-earphone report shows one unlabeled table; Both (a single transducer) is read as the
				// first earphone too.
				m_calInfo[0] = BuildCal(ep1Data.Value, cal.Count == 1 ? null : EnumLocalizationConverter.Convert(Earside.Left));
				// Count is never zero here once the first lookup has run, so the second table is
				// always rebuilt; with no Right entry the FirstOrDefault pair has a null Value and
				// BuildCal returns null.
				if (cal.Count >= 1)
					 m_calInfo[1] = BuildCal(ep2Data.Value, EnumLocalizationConverter.Convert(Earside.Right));
			}
		}

		private void UpdateTableView()
		{
			// A new view bound to this view model is created on every Load.
			Content = new PrintCalibrationDetailsView(this);
		}

		public static void Print(bool? printTable = false)
		{
			try
			{
				// The type is registered only for the length of this call; finally removes it
				// whether the method prints, returns early on a missing template or throws.
				PrintEditorViewModel.RegisterExternalElement(typeof(PrintCalibrationDetailsViewModel));
				var vm = new PrintingViewModel(SuiteProps.GetSetting<Common.Config.Suite.PrintSettings>(), SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>());
				var config = SeldavexServiceProvider.Resolve<IConfiguration>();
				var template = vm.LoadTemplate(TemplateFileName);
				if (template == null)
					return;
				// A null or false printTable both select single-calibration mode; only true
				// switches every matching element to the all-calibrations table.
				foreach (var par in template.FindAll<PrintCalibrationDetailsViewModel>())
					par.ShowAllCalibrationsTable = printTable ==true;

				// Holding Ctrl+Shift+E while printing opens the template in the editor instead of
				// the preview.
				if (KeyboardHelper.IsCtrlShiftDown && 
				    KeyboardHelper.IsKeyDown(System.Windows.Input.Key.E))
					vm.EditPrintTemplate(template);
				else
					vm.PrintPreview(template, null);
			}
			catch (Exception e)
			{
				// Any failure is shown as a warning box with the exception message and is not
				// passed to the caller.
				SuiteProps.WarningMessageBox(e.Message);
			}
			finally
			{
				PrintEditorViewModel.UnregisterExternalElement(typeof(PrintCalibrationDetailsViewModel));
			}
		}
	}
}
