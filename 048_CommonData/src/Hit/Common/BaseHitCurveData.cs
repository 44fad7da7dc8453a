/*
 * Base for hearing-instrument test curves, holding the measurement conditions, a comment, an
 * optional display colour and a creation time, each raising change notifications through
 * SetProperty. It supplies a lazily created parent source for the IChildData link and leaves Color
 * out of data observation. When cloned, it gives the copy its own conditions object.
 */
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Windows.Media;

namespace Common.Data.Hit.Common
{
    [JsonObject]
    public class BaseHitCurveData : ObservableData, IHitCurveData, IChildData
    {
        #region [FIELDS]

        protected string m_comment;
        protected Color? m_color;

        private IChildData.IDataParentSource m_parentDataSet;

        /// <summary>
        /// Starts with a fresh object, so derived classes such as InputOutputCurveData can read
        /// through it right away. The Conditions setter can still replace it with null.
        /// </summary>
        protected HitDataConditions m_conditions = new HitDataConditions();
        /// <summary>
        /// Defaults to the local time at which the instance was constructed.
        /// </summary>
        protected DateTime m_createTime = DateTime.Now;

        #endregion

        #region [PROPERTIES]

        public HitDataConditions Conditions
        {
            get { return m_conditions; }
            set
            {
                // Description is raised only when SetProperty reports a change, so anything bound
                // to Description refreshes together with the conditions.
                if(SetProperty(value, ref m_conditions, nameof(Conditions)))
                    OnPropertyChanged(nameof(Description));
            }
        }

        public string Comment
        {
            get {  return m_comment; }
            set { SetProperty(value, ref m_comment, nameof(Comment)); }
        }

        /// <summary>
        /// Always null here, and its setter discards the value; being virtual, a derived class can
        /// supply text. It is excluded from JSON and from CloneHelper copying.
        /// </summary>
        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public virtual string Description 
        { 
            get { return null; }
            protected set { }
        }

        public Color? Color
        {
            get { return m_color; }
            set { SetProperty(value, ref m_color, nameof(Color)); }
        }

        public DateTime CreateTime 
        {
            get {  return m_createTime; }
            set { SetProperty(value, ref m_createTime, nameof(CreateTime)); }
        }

        #endregion

        #region [IChildData]

        public IChildData.IDataParentSource GetDataParent()
        {
            // Created on the first call, with the same instance returned on every later call.
            return (m_parentDataSet ?? (m_parentDataSet = new ParentDataSource()));
        }

        #endregion

        #region [ObservableData]

        public override bool IgnoreDataObservableProperty(string propertyName)
        {
            // Color is ignored on top of whatever the base already ignores.
            return (base.IgnoreDataObservableProperty(propertyName) || propertyName == nameof(Color));
        }


        #endregion

		#region [IClonable]

        public override object Clone()
        {
            // After the base copy, the conditions field is replaced with a clone of the
            // original's, so the two curves never hold the same conditions object; null stays
            // null.
            var clone = (BaseHitCurveData)base.Clone();

            if(m_conditions != null)
                clone.m_conditions = (HitDataConditions)m_conditions.Clone();

            return clone;
        }

        #endregion
    }
}
