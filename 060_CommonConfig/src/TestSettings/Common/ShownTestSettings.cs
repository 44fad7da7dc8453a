using System.Linq;

using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;

using JetBrains.Annotations;

namespace Common.Config.TestSettings.Common
{
    /// <summary>
    /// Holds the tests that are shown; the list stays null when built with no tests, and only the
    /// setter removes duplicates.
    /// </summary>
    public class ShownTestSettings : Settings
    {
        /// <summary>
        /// An empty or null argument leaves TestsToShow null rather than empty.
        /// </summary>
        public ShownTestSettings([NotNull] params TestId[] testsToShow)
        {
            if (testsToShow != null && testsToShow.Any())
            {
                m_testsToShow = new ObservableCollection<TestId>();
                m_testsToShow.AddRange(testsToShow);
            }
        }

        /// <summary>
        /// Copies the given collection, so later changes to the caller's collection do not reach
        /// these settings.
        /// </summary>
        public ShownTestSettings([NotNull] ObservableCollection<TestId> testsToShow)
        {
            if (testsToShow != null)
            {
                m_testsToShow = new ObservableCollection<TestId>();
                m_testsToShow.AddRange(testsToShow);
            }
        }

        /// <summary>
        /// For serialization
        /// </summary>
        public ShownTestSettings()
        {

        }

        private ObservableCollection<TestId> m_testsToShow;
        public ObservableCollection<TestId> TestsToShow
        {
            get { return m_testsToShow; }
            set
            {
                // Duplicates are dropped and a new collection replaces the old one, so handlers
                // attached to the previous collection are no longer notified; a null value throws.
                m_testsToShow =
                    new ObservableCollection<TestId>(value.Distinct());
            }
        }
    }
}
