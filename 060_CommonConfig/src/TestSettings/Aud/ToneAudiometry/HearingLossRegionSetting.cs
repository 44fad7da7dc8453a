/*
 * Holds one named, file-backed set of hearing loss regions and tracks unsaved edits. The private
 * constructor hooks both collection changes and property changes of contained regions into
 * IsChanged, and schedules Save at application exit. The public constructors either copy regions
 * under a new name or load from a file, and then clear IsChanged. Renaming a loaded setting moves
 * its file to a new path derived from the name, and Save writes JSON only when something changed
 * or a write is forced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class HearingLossRegionSetting : PropertyChangeHelper, IDisposable
    {
        #region Fields

        private string m_name;
        private string m_path;
        private bool m_isReadOnly;
        private readonly bool m_loaded;
        private CollectionElementPropertyObserver<HearingLossRegion> m_itemsObserver;
        private readonly AsyncObservableCollection<HearingLossRegion> m_hearingLossRegions = new AsyncObservableCollection<HearingLossRegion>();

        #endregion Fields

        #region Constructors

        private HearingLossRegionSetting()
        {
            m_hearingLossRegions.CollectionChanged += (s, e) =>
            {
                IsChanged = true;
            };

            m_itemsObserver = new CollectionElementPropertyObserver<HearingLossRegion>(m_hearingLossRegions, (s, e) =>
            {
                IsChanged = true;
            });

            // Save() without force writes only if IsChanged is set, so at exit nothing is written
            // unless an edit happened.
            SuiteProps.Resolve<IOnApplicationExitExecutor>().Add(a => Save(), null);
        }

        public HearingLossRegionSetting(string name, IEnumerable<HearingLossRegion> regions) : this()
        {
            m_name = name;
            if (regions != null)
            {
                foreach (var region in regions)
                {
                    // Each region is copied, so edits here never reach the source setting's
                    // regions. The additions set IsChanged, which is why it is cleared at the end
                    // of this constructor.
                    m_hearingLossRegions.Add(new HearingLossRegion(region));
                }
            }

            // The path is built only after the name is set, because FileName is derived from
            // m_name.
            m_path = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, HearingLossRegionSettings.DataFolder, FileName);
            m_loaded = true;
            IsChanged = false;
        }

        public HearingLossRegionSetting(string name, HearingLossRegionSetting setting) : this(name, setting?.Regions)
        {
        }

        public HearingLossRegionSetting(string path) : this()
        {
            m_path = path;
            JsonTools.Load(this, m_path);
            IsChanged = false;
            // m_loaded becomes true only after loading. Any Name assignment made during
            // JsonTools.Load therefore skips the file move and save in the Name setter.
            m_loaded = true;
        }

        #endregion Constructors

        #region Properties

        [JsonIgnore]
        private bool IsChanged { get; set; }

        [JsonIgnore]
        public string FileName => $"{m_name.GetSafeFileName(true)}{HearingLossRegionSettings.DataFileExtension}";

        public override string ToString() => Name;

        [JsonProperty]
        public string Language { get; set; }

        [JsonProperty]
        public string Name
        {
            get => m_name;
            set
            {
                if (value == m_name)
                {
                    return;
                }

                m_name = value;
                if (m_loaded)
                {
                    // Before renaming, the current file is kept as "<old path>.saved". That copy
                    // is deleted only if the forced save to the new path succeeds, so a failed
                    // save leaves it in place.
                    var oldPath = $"{m_path}.saved";
                    if (File.Exists(m_path))
                    {
                        File.Move(m_path, oldPath);
                    }

                    m_path = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, HearingLossRegionSettings.DataFolder, FileName);
                    if (Save(true) && File.Exists(oldPath))
                    {
                        File.Delete(oldPath);
                    }
                }

                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(LocalizedName));
            }
        }

        [JsonIgnore]
        public string LocalizedName
        {
            get => SuiteProps.ResourceStringOrDefault(m_name, null);
            set => Name = value;
        }

        [JsonProperty]
        public AsyncObservableCollection<HearingLossRegion> Regions => m_hearingLossRegions;

        [JsonProperty]
        public bool IsReadOnly
        {
            get => m_isReadOnly;
            set => SetProperty(value, ref m_isReadOnly);
        }

        [JsonIgnore]
        public string Path
        {
            get => m_path;
            // Assigning Path only changes where Save writes. It neither moves nor creates a file.
            set => m_path = value;
        }

        #endregion Properties

        #region MEthods

        /// <summary>
        /// Returns true only when a write happened and succeeded, and only then clears IsChanged.
        /// Enums are written as their names through StringEnumConverter.
        /// </summary>
        public bool Save(bool force = false)
        {
            if (force || IsChanged)
            {
                if (JsonTools.Save(this, m_path, new StringEnumConverter()))
                {
                    IsChanged = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flushes pending edits before releasing the element observer. Setting the observer to
        /// null makes a second Dispose call harmless for it.
        /// </summary>
        public void Dispose()
        {
            if (IsChanged)
            {
                Save();
            }
            m_itemsObserver?.Dispose();
            m_itemsObserver = null;
        }

        #endregion MEthods
    }
}
