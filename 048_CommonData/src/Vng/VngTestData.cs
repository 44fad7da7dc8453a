/*
 * Holds one recording: an Original list of eye samples, named variants each with its own
 * OriginalData, an id, a UTC creation time, metadata JSON and a ContainsImages flag, while
 * VngTestDataSet wraps a single VngTestData. Clearing empties sample lists in place before
 * dropping them, and cloning copies lists and variants but shares the EyesData samples. During
 * serialization ContainsImages drives the thread-static EyesData.IncludeBitmapInJson flag, saved
 * before and restored after.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Vng
{
    public sealed class VngTestData : ObservableData
    {
        private VNGCore.Models.OriginalData m_original = new VNGCore.Models.OriginalData();
        private IDictionary<string, VngTestVariantData> m_variants;
        private Guid m_dataId = Guid.NewGuid();
        private DateTime m_createdAtUtc = DateTime.UtcNow;
        private string m_metadataJson;
        private bool m_containsImages;
        /// <summary>
        /// Keeps the thread's IncludeBitmapInJson value between OnSerializing and OnSerialized.
        /// </summary>
        [NonSerialized] private bool m_previousIncludeBitmapInJson;

        public Guid DataId
        {
            get { return m_dataId; }
            set { SetProperty(value, ref m_dataId); }
        }

        public DateTime CreatedAtUtc
        {
            get { return m_createdAtUtc; }
            set { SetProperty(value, ref m_createdAtUtc); }
        }

        public bool ContainsImages
        {
            get { return m_containsImages; }
            set { SetProperty(value, ref m_containsImages); }
        }

        public string MetadataJson
        {
            get { return m_metadataJson; }
            set { SetProperty(value, ref m_metadataJson); }
        }

        public VNGCore.Models.OriginalData Original
        {
            get { return m_original; }
            // Null is replaced by an empty OriginalData, so Original is never null after an
            // assignment through this setter.
            set { SetProperty(value ?? new VNGCore.Models.OriginalData(), ref m_original); }
        }

        public IDictionary<string, VngTestVariantData> Variants
        {
            get { return m_variants; }
            set
            {
                // Assigning the same dictionary does nothing; any other value first clears every
                // old variant's samples, so other holders of those variant objects see them
                // emptied, while clones keep their own lists.
                if (ReferenceEquals(m_variants, value))
                    return;

                ClearVariants(m_variants);
                SetProperty(value, ref m_variants);
            }
        }

        [JsonIgnore]
        public override bool HasData
        {
            get { return Original?.EyesList?.Count > 0 || HasAnyVariantData(Variants); }
            protected set { }
        }

        /// <summary>
        /// Empties the current Original in place before replacing it, so other holders of that
        /// object also see no samples; setting Variants to null clears the old variants through its
        /// setter.
        /// </summary>
        public void Clear()
        {
            Original?.Clear();
            Original = new VNGCore.Models.OriginalData();
            Variants = null;
            MetadataJson = null;
            ContainsImages = false;
        }

        /// <summary>
        /// The clone keeps the same DataId and shares EyesData samples, but owns its lists and
        /// variant objects. The flags are assigned after the data properties, so these copied
        /// values are the ones that remain.
        /// </summary>
        public override object Clone()
        {
            var data = new VngTestData
            {
                DataId = DataId,
                CreatedAtUtc = CreatedAtUtc,
                ContainsImages = ContainsImages,
                MetadataJson = MetadataJson,
                Original = Original?.CloneWithSharedSamples() ?? new VNGCore.Models.OriginalData(),
                Variants = CloneVariants(Variants),
                HasNewData = HasNewData,
                IsModified = IsModified,
                IsReadOnly = IsReadOnly
            };

            return data;
        }

        private static IDictionary<string, VngTestVariantData> CloneVariants(IDictionary<string, VngTestVariantData> source)
        {
            if (source == null)
                return null;

            // Always keyed ordinally whatever comparer the source used; null variants stay null.
            var clone = new Dictionary<string, VngTestVariantData>(source.Count, StringComparer.Ordinal);
            foreach (var variant in source)
            {
                clone[variant.Key] = (VngTestVariantData)variant.Value?.Clone();
            }

            return clone;
        }

        private static void ClearVariants(IDictionary<string, VngTestVariantData> source)
        {
            if (source == null)
                return;

            foreach (var variant in source.Values)
            {
                variant?.Clear();
            }
        }

        private static bool HasAnyVariantData(IDictionary<string, VngTestVariantData> variants)
        {
            if (variants == null)
                return false;

            foreach (var variant in variants.Values)
            {
                if (variant != null && variant.HasData)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the thread's flag and sets it to ContainsImages, so EyesData bitmaps are written
        /// only for data marked as containing images; OnSerialized restores the saved value
        /// afterwards.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            m_previousIncludeBitmapInJson = VNGCore.Models.EyesData.IncludeBitmapInJson;
            VNGCore.Models.EyesData.IncludeBitmapInJson = ContainsImages;
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            VNGCore.Models.EyesData.IncludeBitmapInJson = m_previousIncludeBitmapInJson;
        }
    }

    /// <summary>
    /// One named variant with its own sample list; Clear and Clone follow the same in-place
    /// clearing and shared-sample rules as VngTestData.
    /// </summary>
    public sealed class VngTestVariantData : ObservableData
    {
        private VNGCore.Models.OriginalData m_original = new VNGCore.Models.OriginalData();

        public VNGCore.Models.OriginalData Original
        {
            get { return m_original; }
            set { SetProperty(value ?? new VNGCore.Models.OriginalData(), ref m_original); }
        }

        [JsonIgnore]
        public override bool HasData
        {
            get { return Original?.EyesList?.Count > 0; }
            protected set { }
        }

        public void Clear()
        {
            Original?.Clear();
            Original = new VNGCore.Models.OriginalData();
        }

        public override object Clone()
        {
            var data = new VngTestVariantData
            {
                Original = Original?.CloneWithSharedSamples() ?? new VNGCore.Models.OriginalData(),
                HasNewData = HasNewData,
                IsModified = IsModified,
                IsReadOnly = IsReadOnly
            };

            return data;
        }
    }

    public sealed class VngTestDataSet : DataSet<VngTestData>
    {
        public VngTestDataSet(TestId testId) : this(testId, null, null)
        {
        }

        internal VngTestDataSet(TestId testId, ISession session, object dbId = null) : base(testId, dbId)
        {
            Session = session;
        }

        public VngTestDataSet() : base(TestId.None)
        {
        }

        [JsonIgnore]
        public override bool HasData
        {
            get { return Data?.HasData ?? false; }
        }

        public void ReplaceData(VngTestData data)
        {
            // A different object replaces the current one only after the current one is cleared in
            // place, so callers must not keep using the old instance; passing the current instance
            // skips the clear.
            if (data == null)
                throw new ArgumentNullException("data");

            var wasHasData = HasData;
            if (!ReferenceEquals(this.Data, data))
            {
                this.Data?.Clear();
                this.Data = data;
            }

            // HasData has no setter to raise its own change, so it is raised here when it flips:
            // an empty set given data with samples goes from false to true, notifies, and sets
            // HasNewData and IsModified to true.
            if (wasHasData != HasData)
                OnPropertyChanged("HasData");

            HasNewData = HasData;
            IsModified = HasData;
        }

        public override void Clear()
        {
            var wasHasData = HasData;
            this.Data?.Clear();
            this.Data = null;
            // With Data null HasData is now false, so the change is raised only if data was
            // present, and both flags end false.
            if (wasHasData)
                OnPropertyChanged("HasData");
            HasNewData = HasData;
            IsModified = HasData;
        }
    }
}
