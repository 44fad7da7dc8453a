/*
 * Keeps the hearing-aid presets read from the .haid files in the data folder's HearingAids
 * directory, with a built-in default placed first, and the per-ear assignment of settings, which
 * is restored from and written back to HearingAidSettings.json in that directory. Ear assignments
 * live in one dictionary keyed by Earside. SetHearingAid turns a shared Both entry into per-side
 * entries and the reverse, clones every settings object it stores and moves the change-handler
 * subscriptions along with the entries. Assignments and edits to stored entries mark the manager
 * changed, and pending changes are written when the process exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Config.TestSettings.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HearingAidManager : PropertyChangeHelper
    {
        private readonly IObservableCollection<HearingAidSettings> m_availableHearingAidPresets =
            new ObservableCollection<HearingAidSettings>();
        private Guid m_defaultHearingAid;
        /// <summary>
        /// Key Both means one settings object serves both ears, while Left and Right hold per-side
        /// objects; each value stored here has OnHearingAidPropertyChanged attached.
        /// </summary>
        private Dictionary<Earside, HearingAidSettings> m_hearingAids;
        /// <summary>
        /// Set by any assignment or edit of a stored entry; Save writes only while this is true,
        /// unless forced.
        /// </summary>
        private bool m_changed;

        public HearingAidManager()
        {
            SuiteProps.Register<HearingAidManager>(this);
            var root = Path.Combine(SuiteProps.Configuration.DataPath, @"HearingAids");
            HearingAidSettings hs;
            if (Directory.Exists(root))
            {
                foreach (var file in Directory.GetFiles(root, @"*.haid"))
                {
                    hs = new HearingAidSettings();

                    // A file that fails to load is skipped, because Load returns false instead of
                    // throwing.
                    if (hs.Load(file)) m_availableHearingAidPresets.Add(hs);
                }
            }
            else FileHelper.CreateDirectory(root, false);

            // Sorting happens before the default is inserted, so the default stays first whatever
            // its localized name is.
            var sortedPresets = m_availableHearingAidPresets.OrderBy(hi => hi.Name).ToList();
            m_availableHearingAidPresets.Clear();
            foreach (var preset in sortedPresets) m_availableHearingAidPresets.Add(preset);
            // The default gets the fixed c_defaultGuid that IsDefault, GetDefault and
            // CanDeletePreset test for; a null localized name becomes an empty string.
            hs = new HearingAidSettings(Localization.Properties.Resources.Default ?? "") { Guid = c_defaultGuid };
            m_availableHearingAidPresets.Insert(0, hs);

            // Fills the opt-in DefaultHearingAid and HearingAids properties; the .json extension
            // keeps this file out of the *.haid scan above.
            JsonTools.Load(this, Path.Combine(root, "HearingAidSettings.json"),
                new JsonConverter[] { new StringEnumConverter() });
            if (m_hearingAids == null) m_hearingAids = new Dictionary<Earside, HearingAidSettings>();
            // A missing or empty assignment starts as one fresh settings object shared under Both.
            if (m_hearingAids.Count == 0) m_hearingAids.Add(Earside.Both, new HearingAidSettings());
            foreach (var pair in m_hearingAids)
            {
                pair.Value.PropertyChanged += OnHearingAidPropertyChanged;
            }

            // Pending changes are saved at process exit; Save does nothing there when m_changed is
            // false.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { Save(); };

            // Reset last, because the property setters used while the JSON was applied set the
            // flag.
            m_changed = false;
        }

        [JsonProperty]
        private Guid DefaultHearingAid
        {
            get { return m_defaultHearingAid; }
            set { if (SetProperty(value, ref m_defaultHearingAid)) m_changed = true; }
        }

        [JsonProperty]
        private Dictionary<Earside, HearingAidSettings> HearingAids
        {
            get { return m_hearingAids; }
            set
            {
                // Reference comparison: assigning the same dictionary instance does not count as a
                // change.
                if (m_hearingAids == value) return;
                m_hearingAids = value;
                m_changed = true;
            }
        }

        public bool IsDefault(HearingAidSettings hi)
        {
            return hi.Guid == c_defaultGuid;
        }

        public HearingAidSettings GetDefault()
        {
            // The constructor always inserts this entry and DeletePreset refuses to remove it, so
            // First finds it unless the collection is changed some other way.
            return AvailableHearingAidPresets.First(x => x.Guid == c_defaultGuid);
        }

        public IObservableCollection<HearingAidSettings> AvailableHearingAidPresets
        {
            get { return m_availableHearingAidPresets; }
        }

        public void SavePreset(string name, HearingAidSettings settings)
        {
            // SaveAs renames the settings and writes them to HearingAids under a name-based file
            // name; the entry is appended, so the list is not re-sorted.
            settings.SaveAs(name);
            m_availableHearingAidPresets.Add(settings);
        }

        public bool CanDeletePreset(HearingAidSettings hiSettings)
        {
            return hiSettings != null && hiSettings.Guid != c_defaultGuid;
        }

        public bool DeletePreset(HearingAidSettings hiSettings)
        {
            if (!CanDeletePreset(hiSettings)) return false;

            // The file is deleted only when the instance was actually in the list.
            if (m_availableHearingAidPresets.Remove(hiSettings))
            {
                hiSettings.Delete();
                return true;
            }

            return false;
        }

        public bool IsSameEarside
        {
            // Also false when no dictionary exists yet.
            get { return m_hearingAids?.ContainsKey(Earside.Both) ?? false; }
        }

        public HearingAidSettings LeftHearingAid
        {
            get
            {
                // Non-strict lookup: when only a Both entry is stored, this returns that shared
                // object.
                return GetHearingAid(Earside.Left, null, false);
            }
        }

        public HearingAidSettings GetHearingAid(Earside earside, HearingAidSettings baseHearingAidSetings = null)
        {
            // Strict lookup never falls back to Both, so requesting one side while Both is stored
            // splits the assignment (see the private overload).
            return GetHearingAid(earside, baseHearingAidSetings, true);
        }

        public HearingAidSettings RightHearingAid
        {
            get
            {
                return GetHearingAid(Earside.Right, null, false);
            }
        }

        /// <summary>
        /// Tries the exact key, then Both when not strict, then stores a clone of
        /// baseHearingAidSetings, the default preset or the first preset. Example: with {Both: A},
        /// a strict request for Left clones default D to D1; SetHearingAid stores its own clone D2
        /// under Left and moves A to Right, and the final lookup returns D2. The result is null
        /// only when no base is given and the preset list is empty.
        /// </summary>
        private HearingAidSettings GetHearingAid(Earside earside,
            HearingAidSettings baseHearingAidSetings, bool strictEarside)
        {
            HearingAidSettings hearingAid;
            if (m_hearingAids.TryGetValue(earside, out hearingAid)) return hearingAid;

            if (!strictEarside && m_hearingAids.TryGetValue(Earside.Both, out hearingAid)) return hearingAid;

            var hearingAidToUse = baseHearingAidSetings;
            if (hearingAidToUse == null)
                hearingAidToUse =
                    AvailableHearingAidPresets.FirstOrDefault(hi => IsDefault(hi)) ??
                    AvailableHearingAidPresets.FirstOrDefault();
            if (hearingAidToUse != null)
            {
                hearingAidToUse = hearingAidToUse.Clone() as HearingAidSettings;

                // SetHearingAid stores its own clone, so the stored object is looked up again
                // under the key SetHearingAid used: Same and dual-like earsides map to Both.
                SetHearingAid(earside, hearingAidToUse);
                HearingAidSettings stored;
                if (m_hearingAids.TryGetValue(earside == Earside.Same || earside.IsLikeDualSide() ? Earside.Both : earside,
                    out stored)) hearingAidToUse = stored;
            }

            return hearingAidToUse;
        }


        public void SetHearingAid(Earside earside, HearingAidSettings settings)
        {
            // Same is always stored as Both.
            if (earside == Earside.Same) earside = Earside.Both;

            HearingAidSettings current;
            // Assigning the very object that is already stored changes nothing.
            if (m_hearingAids.TryGetValue(earside, out current) && settings == current) return;

            // Handlers are detached from every entry and reattached after the edit, so removed
            // entries stop reporting and each kept entry has exactly one subscription.
            foreach (var pair in m_hearingAids)
            {
                pair.Value.PropertyChanged -= OnHearingAidPropertyChanged;
            }

            // Dual-like earsides replace both per-side entries with a single clone stored under
            // Both.
            if (earside.IsLikeDualSide())
            {
                m_hearingAids.Remove(Earside.Left);
                m_hearingAids.Remove(Earside.Right);
                m_hearingAids[Earside.Both] = settings.Clone() as HearingAidSettings;
                OnPropertyChanged(nameof(LeftHearingAid));
                OnPropertyChanged(nameof(RightHearingAid));
            }
            else
            {
                m_hearingAids[earside] = settings.Clone() as HearingAidSettings;
                HearingAidSettings shared;
                // Splitting a shared assignment: the old Both object moves to the opposite side.
                if (m_hearingAids.TryGetValue(Earside.Both, out shared))
                {
                    m_hearingAids.Remove(Earside.Both);
                    // When the caller passed the shared object itself, the opposite side gets a
                    // copy, so no stored entry is the caller's instance.
                    if (shared == settings) shared = shared.Clone() as HearingAidSettings;
                    m_hearingAids.Add(earside == Earside.Left ? Earside.Right : Earside.Left, shared);
                }

                OnPropertyChanged(earside == Earside.Left ? nameof(LeftHearingAid) : nameof(RightHearingAid));
            }

            foreach (var pair in m_hearingAids)
            {
                pair.Value.PropertyChanged += OnHearingAidPropertyChanged;
            }

            m_changed = true;
        }

        private void OnHearingAidPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any edit other than a rename clears the preset name, so changed settings no longer
            // show as that preset; the notifications this clearing raises re-enter here but find
            // Name already null.
            if (args.PropertyName != nameof(HearingAidSettings.Name)) (sender as HearingAidSettings).Name = null;
            // Reading LeftHearingAid or RightHearingAid can itself store a new entry when neither
            // that side nor Both is present.
            if (sender == LeftHearingAid) OnPropertyChanged(nameof(LeftHearingAid));
            if (sender == RightHearingAid) OnPropertyChanged(nameof(RightHearingAid));
            m_changed = true;
        }

        private void Save(bool force = false)
        {
            if (!m_changed && !force) return;

            // Writes the same file the constructor loads.
            JsonTools.Save(this, Path.Combine(SuiteProps.Configuration.DataPath,
                @"HearingAids", @"HearingAidSettings.json"), new JsonConverter[] { new StringEnumConverter() });
            m_changed = false;
        }

        private static readonly Guid c_defaultGuid = new Guid(@"7CC4F8C9-AB46-4700-A24A-B4C4BF94CFEC");
    }
}
