using System.Collections.Generic;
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

        private TestId? m_defaultTest;
        /// <summary>
        /// The test a module selects first when its start parameters name none; null for the
        /// first shown test.
        /// </summary>
        public TestId? DefaultTest
        {
            get { return m_defaultTest; }
            set { SetProperty(value, ref m_defaultTest); }
        }

        private Dictionary<ModuleId, List<TestId>> m_knownTests;
        /// <summary>
        /// Per module, the tests it offered when last activated.
        /// </summary>
        public Dictionary<ModuleId, List<TestId>> KnownTests
        {
            get { return m_knownTests; }
            set { m_knownTests = value; }
        }

        public bool IsShown(TestId testId)
        {
            return m_testsToShow != null && m_testsToShow.Contains(testId);
        }

        /// <summary>
        /// Remembers the tests <paramref name="moduleId"/> offers now; a test it did not offer
        /// before (e.g. one a new licence allows) is added to the shown tests. The first call for
        /// a module only remembers them.
        /// </summary>
        public void UpdateKnownTests(ModuleId moduleId, IEnumerable<TestId> tests)
        {
            var offered = tests.ToList();
            if (m_knownTests == null)
                m_knownTests = new Dictionary<ModuleId, List<TestId>>();

            if (m_knownTests.TryGetValue(moduleId, out var known))
            {
                if (m_testsToShow == null)
                    m_testsToShow = new ObservableCollection<TestId>();
                foreach (var testId in offered.Where(t => !known.Contains(t) && !m_testsToShow.Contains(t)))
                    m_testsToShow.Add(testId);
            }

            m_knownTests[moduleId] = offered;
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
