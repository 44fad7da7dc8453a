/*
 * Represents one speech banana stored as JSON: its name, language, banana outline points, phoneme
 * points, a read-only flag and the name of a separate common-sounds file. Adding or removing
 * points, or changing a property of a point, sets IsChanged. That arms a delayed saver with
 * interval 10000, and a successful save stops it again. The private constructor wires these
 * observers and registers a save on application exit, so every public constructor chains to it
 * first. Renaming an instance after it has loaded moves its file to a path built from the new
 * name.
 */
using Common.Icons;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
	public class SpeechBananaSetting : PropertyChangeHelper, IDisposable
	{
		private string m_name;
		private string m_language;
		private string m_path;
		private bool m_isReadOnly;
		
		/// <summary>
		/// This is false while a constructor or the JSON load is still running, so the Name setter
		/// only stores the value and moves no files.
		/// </summary>
		private readonly bool m_loaded;
		private readonly IntervalAction<SpeechBananaSetting> m_delayedSaver;
		private bool m_changed;

		private CollectionElementPropertyObserver<TonePoint> m_bananaPointsObserver;
		private CollectionElementPropertyObserver<PhonemePoint> m_phonemePointsObserver;

		private string m_commonSounds;

		private readonly AsyncObservableCollection<TonePoint> m_bananaPoints = new AsyncObservableCollection<TonePoint>();
		private readonly AsyncObservableCollection<PhonemePoint> m_phonemePoints = new AsyncObservableCollection<PhonemePoint>();
		private readonly AsyncObservableCollection<CommonSoundPoint> m_commonSoundPoints = new AsyncObservableCollection<CommonSoundPoint>();

		private SpeechBananaSetting()
		{
			m_bananaPoints.CollectionChanged += OnBananaPointsCollectionChanged;
			m_phonemePoints.CollectionChanged += OnPhonemePointsCollectionChanged;
			m_bananaPointsObserver = new CollectionElementPropertyObserver<TonePoint>(m_bananaPoints, OnBananaCollectionElementChanged);
			m_phonemePointsObserver = new CollectionElementPropertyObserver<PhonemePoint>(m_phonemePoints, OnPhonemeCollectionElementChanged);
			// The saver starts with interval 0 and is armed only when IsChanged becomes true.
			m_delayedSaver = new IntervalAction<SpeechBananaSetting>(a => Save(), 0, null);
			SuiteProps.Resolve<IOnApplicationExitExecutor>().Add(a => Save(), null);
		}

		public SpeechBananaSetting(string name, IEnumerable<TonePoint> banPoints, IEnumerable<PhonemePoint> phoPoints)
			: this()
		{
			m_name = name;

			if (banPoints != null)
				foreach (var point in banPoints)
					m_bananaPoints.Add(new TonePoint(point.Frequency, point.Level));

			if (phoPoints != null)
				foreach (var point in phoPoints)
					m_phonemePoints.Add(new PhonemePoint(point.Frequency, point.Level, point.Phoneme));

			// The path is DataPath, then "SpeechBanana", then the name made file-safe with ".sbc"
			// appended.
			m_path = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, "SpeechBanana", FileName);
			m_loaded = true;
			// Adding the points above raised CollectionChanged and set IsChanged. Clearing it
			// stops the saver, so building an instance does not write it to disk.
			IsChanged = false;
		}

		public SpeechBananaSetting(string name, SpeechBananaSetting setting)
			: this(name, setting?.Points, setting?.PhonemePoints)
		{
		}

		public SpeechBananaSetting(string path)
			: this()
		{
			m_path = path;
			// The load assigns the JSON properties through their setters. The private CommonSounds
			// setter therefore also loads the common-sound points.
			JsonTools.Load(this, m_path);
			m_loaded = true;
			IsChanged = false;
		}

		[JsonIgnore]
		private bool IsChanged
		{
			get { return m_changed; }
			set
			{
				m_changed = value;

				// Every change sets the interval to 10000 again.
				if (m_changed)
					m_delayedSaver.Interval = 10000;
				else
					m_delayedSaver.Stop();
			}
		}

		[JsonIgnore]
		public string FileName
		{
			get { return m_name.GetSafeFileName(true) + ".sbc"; }
		}

		private void OnBananaCollectionElementChanged(object sender, PropertyChangedEventArgs agrs)
		{
			IsChanged = true;
		}
		
		private void OnPhonemeCollectionElementChanged(object sender, PropertyChangedEventArgs agrs)
		{
			IsChanged = true;
		}

		private void OnBananaPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs agrs)
		{
			IsChanged = true;
		}

		private void OnPhonemePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs agrs)
		{
			IsChanged = true;
		}

		public override string ToString()
		{
			return Name;
		}

		[JsonProperty]
		public string Name
		{
			get { return m_name; }
			set
			{
				// Assigning the same name does nothing, so no file is moved.
				if (value == m_name)
					return;

				m_name = value;

				if (m_loaded)
				{
					// The old file is renamed to, for example, "Name.sbc.saved" and the banana is
					// force-saved to the new path. The backup is deleted only if that save
					// succeeds, so a failed save leaves it on disk.
					var saved = m_path + ".saved";
					if (File.Exists(m_path))
						File.Move(m_path, saved);

					m_path = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, "SpeechBanana", FileName);

					if (Save(true))
						if (File.Exists(saved))
							File.Delete(saved);
				}

				OnPropertyChanged(nameof(Name));
			}
		}

		[JsonProperty]
		public string Language
		{
			get { return m_language; }
			set { m_language = value; }
		}

		[JsonProperty]
		public AsyncObservableCollection<TonePoint> Points
		{
			get { return m_bananaPoints; }
		}

		[JsonProperty]
		public AsyncObservableCollection<PhonemePoint> PhonemePoints
		{
			get { return m_phonemePoints; }
		}

		/// <summary>
		/// These points come from the separate file named by CommonSounds, so they are not written
		/// into this banana's JSON.
		/// </summary>
		[JsonIgnore]
		public AsyncObservableCollection<CommonSoundPoint> CommonSoundPoints
		{
			get { return m_commonSoundPoints; }
		}

		private void LoadCommonSounds()
		{
			// A null or empty file name just clears the common-sound points.
			if (String.IsNullOrEmpty(m_commonSounds))
			{
				m_commonSoundPoints.Clear();
				return;
			}

			var file = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, "SpeechBanana", m_commonSounds);
			// The stored name is relative to the SpeechBanana folder under the data path.
			JsonTools.Load(m_commonSoundPoints, file);
		}

		[JsonProperty]
		private string CommonSounds
		{
			get { return m_commonSounds; }
			set
			{
				if (value != m_commonSounds)
				{
					m_commonSounds = value;
					LoadCommonSounds();
				}
			}
		}

		[JsonProperty]
		public bool IsReadOnly
		{
			get { return m_isReadOnly; }
			set
			{
				// ReSharper disable once ExplicitCallerInfoArgument
				SetProperty(value, ref m_isReadOnly, nameof(IsReadOnly));
			}
		}

		[JsonIgnore]
		public string Path
		{
			get { return m_path; }
			set { m_path = value; }
		}

		public bool Save(bool force = false)
		{
			// With force, the changed flag is ignored. Save returns false when there is nothing to
			// save or JsonTools.Save fails, and then the flag stays set.
			if (force || IsChanged)
				if (JsonTools.Save(this, m_path, new StringEnumConverter()))
				{
					IsChanged = false;
					return true;
				}

			return false;
		}

		public void Dispose()
		{
			// Pending changes are written before the observers are detached, because edits after
			// that point no longer set IsChanged.
			if (IsChanged)
				Save();

			m_bananaPointsObserver?.Dispose();
			m_phonemePointsObserver?.Dispose();

			m_bananaPointsObserver = null;
			m_phonemePointsObserver = null;
		}
	}
}
