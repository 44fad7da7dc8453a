/*
 * Holds a recording of EyesData samples guarded by SyncRoot: Clone copies the list under the lock
 * and clones every sample, CloneWithSharedSamples copies only the list so both objects hold the
 * same sample instances, and Clear empties the list in place. Code that adds to EyesList must take
 * the same lock for these copies to see a consistent list.
 */
using System;
using System.Collections.Generic;
using Common.Data.Helpers;
using Newtonsoft.Json;

namespace VNGCore.Models
{
    public class OriginalData : ObservableData, ICloneable
    {
        protected IList<EyesData> m_eyesList = new List<EyesData>();

        public IList<EyesData> EyesList
        {
            get { return m_eyesList; }
            set { SetProperty(value, ref m_eyesList); }
        }

        [JsonIgnore] public override bool HasData
        {
            // A null list yields a null count, which compares as false, so HasData is false for
            // both null and empty lists; the empty setter ignores writes.
            get { return EyesList?.Count > 0; }
            protected set { }
        }

        [JsonIgnore] public object SyncRoot { get; } = new object();

        /// <summary>
        /// Time when this data control is created.
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;

        public override object Clone()
        {
            var data = new OriginalData {CreateTime = CreateTime};
            List<EyesData> clonedList;
            lock (SyncRoot)
            {
                clonedList = new List<EyesData>(EyesList.Count);
                foreach (var eyesData in EyesList)
                {
                    clonedList.Add((EyesData) eyesData.Clone());
                }
            }

            data.EyesList = clonedList;
            return data;
        }

        public OriginalData CloneWithSharedSamples()
        {
            var data = new OriginalData {CreateTime = CreateTime};
            lock (SyncRoot)
            {
                data.EyesList = new List<EyesData>(EyesList);
            }

            return data;
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                EyesList.Clear();
            }
        }
    }
}
