using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    [JsonObject]
    [SuppressMessage("ReSharper", "InheritdocConsiderUsage")]
    public abstract class SessionData : PropertyChangeHelper, ISessionData
    {
        # region Members
        /// <summary>
        /// readonly keeps this one list for the lifetime of the object; JSON fills it in place.
        /// </summary>
        protected readonly IList<IDataSet> m_dataSets = new List<IDataSet>();
        protected ModuleId m_moduleId;
        protected Earside m_earside;
        protected IClient m_client;
        protected Version m_version;
        protected String m_deviceName;
        protected String m_deviceSerial;
        #endregion


        #region abstract

        [JsonProperty]
        public abstract DateTime CreationDate { get; set; }

        public abstract Object Clone();

        public abstract event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion


        #region Constructor
        public SessionData()
        {
        }

        public SessionData(ModuleId moduleId, Earside earside, IClient client = null)
        {
            m_moduleId = moduleId;
            m_earside = earside;
            m_client = client;
        }
        #endregion


        #region Enumerators
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IDataSet> GetEnumerator()
        {
            return DataSets.GetEnumerator();
        }

        #endregion


        #region Properties serializable
        /// <summary>
        /// Gets or sets the software version.  No equivalent in database 
        /// </summary>
        /// <value></value>
        /// <returns>Version of the software used to store this session.</returns>
        /// <remarks>This does <b>not</b> refer to the database version.</remarks>
        public virtual Version Version
        {
            get { return m_version; }
            set { SetProperty(value, ref m_version); }
        }

        /// <summary>
        /// Gets or sets the session module ID.
        /// </summary>
        /// <value>The <see cref="ModuleId"/> of the session.</value>
        [JsonProperty]
        public ModuleId ModuleId
        {
            get { return m_moduleId; }
            protected set { m_moduleId = value; }
        }

        /// <summary>
        /// Gets or sets the earside of the session. This could be an individual value defined by <see cref="Common.Interfaces.Enums.Earside"/>
        /// or <see cref="Common.Interfaces.Enums.Earside.Undefined"/> if the session can be used for both the right and left sides (legacy sessions).
        /// </summary>
        /// <value>The <see cref="Common.Interfaces.Enums.Earside"/> value for the side <see cref="Earside"/> or session of both sides.</value>
        [JsonProperty]
        public Earside Earside
        {
            get { return m_earside; }
            protected set { m_earside = value; }
        }

        /// <summary>
        /// Null values are left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Group { get; set; }

        /// <inheritdoc />
        /// <remarks>Specifies device name used for a last calibration of one of sub-sessions. No equivalent in any database.</remarks>
        public virtual String DeviceName
        {
            get { return m_deviceName; }
            set { SetProperty(value, ref m_deviceName); }
        }

        /// <inheritdoc />
        /// <remarks>Specifies device serial number used for a last calibration of one of sub-sessions. No equivalent in any database.</remarks>
        public virtual String DeviceSerial
        {
            get { return m_deviceSerial; }
            set { SetProperty(value, ref m_deviceSerial); }
        }
        #endregion


        #region Properties non-XML serializable
        /// <summary>
        /// This returns the earliest calibration date found among the datasets.
        /// This returns null if there are no datasets with a calibration date.
        /// </summary>
        /// <returns>The earliest calibration date</returns>
        [JsonIgnore]
        public DateTime? CalibrationDate => DataSets.Where(n => n.CalibrationDate != null).OrderBy(n => n.CalibrationDate).FirstOrDefault()?.CalibrationDate;

        /// <summary>Gets a localized description of specific session.
        /// </summary>
        [JsonIgnore]
        public string Description
        {
            get
            {
                // first, the module tag
                string description = EnumLocalizationConverter.Convert(m_moduleId, "short");
                // Modules that allow only one session per ear get no ear-side suffix, for example
                // "ABR, Left" against "ABR".
                if (!m_moduleId.IsSingleSessionPerEarside())
                {
                    // add side tag
                    description += ", " + EnumLocalizationConverter.Convert(m_earside);
                }
                return description;
            }
        }

        /// <summary>
        /// Determines if this session has any data.
        /// </summary>
        [CloneIgnore]
        [JsonIgnore]
        public Boolean HasData
        {
            get
            {
                // if any dataSet has data, session has data.
                return DataSets != null && DataSets.Any(d => d.HasData);
            }
        }

        [CloneIgnore]
        [JsonIgnore]
        public Boolean HasNewData
        {
            get
            {
                // if any dataSet has new data, session has new data.
                return DataSets != null && DataSets.Any(d => d.HasData && d.HasNewData);
            }
            set
            {
                // The value is recorded before forwarding, so the event fires only when the
                // combined result changes. Datasets with no data can keep it unchanged.
                var hasNewData = HasNewData;
                // forward the state to all datasets
                foreach (var dataSet in DataSets)
                {
                    dataSet.HasNewData = value;
                }
                // if changed, raise event
                if (hasNewData != HasNewData)
                {
                    OnPropertyChanged(nameof(HasNewData));
                }
            }
        }

        /// <summary>
        /// Determines if this session has any modifications that have been done to the data.
        /// </summary>
        /// <value>
        ///   <c>True</c> if any of the data has been modified; otherwise, <c>False</c>.
        /// </value>
        [CloneIgnore]
        [JsonIgnore]
        public Boolean IsModified
        {
            get
            {
                // if any dataSet is modified, session is modified.
                return DataSets != null && DataSets.Any(d => d.IsModified);
            }
            set
            {
                var saved = IsModified;
                // forward the state to all datasets
                foreach (var dataSet in DataSets)
                {
                    dataSet.IsModified = value;
                }
                // if changed, raise event
                if (saved != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }

        /// <summary>Gets/sets data sent by client.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public virtual IClient Client
        {
            get { return m_client; }
            set { SetProperty(value, ref m_client); }
        }
        #endregion

        #region Properties infrastructure

        /// <summary>Gets the collection of acquired data sets. Session must contain at least one <see cref="IDataSet"/>.
        /// </summary>
        [JsonProperty]
        public virtual IList<IDataSet> DataSets => m_dataSets;
        #endregion

        public override String ToString()
        {
            return CreationDate.ToString(CultureInfo.CurrentCulture);
        }


        /// <summary>
        /// Intended as the handler for each dataset's PropertyChanged. Only the three aggregate
        /// flags are passed on, under the session's own property names.
        /// </summary>
        protected void OnDataSetPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(HasData):
                    OnPropertyChanged(nameof(HasData));
                    break;

                case nameof(HasNewData):
                    OnPropertyChanged(nameof(HasNewData));
                    break;

                case nameof(IsModified):
                    OnPropertyChanged(nameof(IsModified));
                    break;
            }
        }

    }
}
