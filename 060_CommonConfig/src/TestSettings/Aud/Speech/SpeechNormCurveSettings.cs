/*
 * Builds the list of selectable speech norm curves when constructed: a placeholder entry named
 * "--" made with a null path, then one entry for each ".snc" file in the SpeechNorms folder under
 * the configured data path. The first entry whose Language passes the culture check becomes the
 * initial selection, or null if none passes. The selection can be set directly or by file name.
 * Setting it either way also raises a change notification for SelectedCurveFileName.
 * SelectedCurveFileName is the only one of these properties not excluded from JSON.
 */
using Common.Config.Attributes;
using Common.SuiteTools;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Common.Config.TestSettings.Aud.Speech
{
	public class SpeechNormCurveSettings : Settings
	{
		public const string StorageFolder = "SpeechNorms";
		public const string FileExtension = ".snc";
		private readonly List<SpeechNormCurveSetting> m_availableSettings = new List<SpeechNormCurveSetting>();
		private SpeechNormCurveSetting m_selectedCurve;

		public SpeechNormCurveSettings()
		{
			// The placeholder stays at index 0, ahead of any file entries.
			m_availableSettings.Add(new SpeechNormCurveSetting(null) { Name = "--" });

			var curveDir = Path.Combine(SuiteProps.Configuration.DataPath, StorageFolder);
			// A missing folder leaves the placeholder as the only entry.
			if (Directory.Exists(curveDir))
				foreach (var file in Directory.GetFiles(curveDir, "*" + FileExtension))
					m_availableSettings.Add(new SpeechNormCurveSetting(file));

			m_selectedCurve = m_availableSettings.FirstOrDefault(s => CultureProps.HasCulture(s.Language));
		}

		[JsonIgnore, DoNotShow]
		public bool IsEmpty
		{
			// A curve whose Curves list is null makes the comparison null == 0, which is false, so
			// that curve does not count as empty.
			get { return (SelectedCurve == null) || (SelectedCurve.Curves?.Count == 0); }
		}

		[JsonIgnore, DoNotShow]
		public IEnumerable<SpeechNormCurveSetting> AvailableSettings
		{
			get { return m_availableSettings;  }
		}

		[JsonIgnore, DoNotShow]
		[View(ViewType.ComboBox)]
		[Group(nameof(Localization.Properties.Resources.Speech_Group))]
		[Label(nameof(Localization.Properties.Resources.SpeechNormCurve_Desc))]
		public SpeechNormCurveSetting SelectedCurve
		{
			get { return m_selectedCurve; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				if (SetProperty(value, ref m_selectedCurve, nameof(SelectedCurve)))
					OnPropertyChanged(nameof(SelectedCurveFileName));
			}
		}

		[DoNotShow]
		public string SelectedCurveFileName
		{
			get { return m_selectedCurve?.FileName; }
			// A name matching no entry sets the selection to null.
			set { SelectedCurve = m_availableSettings.FirstOrDefault(n => n.FileName == value); }
		}
	}
}
