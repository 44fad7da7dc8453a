using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;

namespace Modules.ImpModule.ViewModels
{
    /// <summary>
    /// A test of the impedance module: the data that the tympanometer sends for an ear is kept in
    /// this test's data set of that ear's session (one session per ear).
    /// </summary>
    public abstract class BaseImpTestViewModel<TDataSet, TData> : BaseTestViewModel
        where TDataSet : CollectionDataSet<TData>, new()
        where TData : class, IData
    {
        protected readonly ImpViewModel m_impViewModel;

        protected BaseImpTestViewModel(IModuleController moduleController, ImpViewModel impViewModel, TestId testId)
            : base(moduleController, testId)
        {
            m_impViewModel = impViewModel;
        }

        public ImpViewModel ImpViewModel => m_impViewModel;

        /// <summary>
        /// The data set of the ear shown; null while that ear has no data.
        /// </summary>
        public TDataSet DataSet => TryGetDataSet(Earside);

        /// <summary>
        /// Adds the data to the ear's data set, which is made (with its session) when missing.
        /// Returns the data set, or null when there is no store to make a session in.
        /// </summary>
        public TDataSet NewDataAvailable(Earside earside, TData data)
        {
            TDataSet dataSet = GetDataSet(earside);
            dataSet?.Add(data);
            OnPropertyChanged(nameof(DataSet));
            return dataSet;
        }

        public override void ClearData()
        {
            TryGetDataSet(Earside.Left)?.Clear();
            TryGetDataSet(Earside.Right)?.Clear();
        }

        public override void OnDataUpdated() => OnPropertyChanged(nameof(DataSet));

        protected override void OnEarsideChanged() => OnPropertyChanged(nameof(DataSet));

        private ISession TryGetSession(Earside earside) =>
            m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Impedance && s.Earside == earside);

        private TDataSet TryGetDataSet(Earside earside) =>
            TryGetSession(earside)?.FirstOrDefault(d => d.TestId == TestId) as TDataSet;

        private TDataSet GetDataSet(Earside earside)
        {
            ISession session = TryGetSession(earside);
            if (session == null)
            {
                session = m_moduleController.Database?.CreateSession(ModuleId.Impedance, earside);
                if (session == null)
                {
                    return null;
                }
                m_moduleController.Sessions.Add(session);
            }

            if (!(session.FirstOrDefault(d => d.TestId == TestId) is TDataSet dataSet))
            {
                dataSet = new TDataSet();
                session.Add(dataSet);
            }
            return dataSet;
        }
    }
}
