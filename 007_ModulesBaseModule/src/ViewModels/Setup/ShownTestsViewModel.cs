/*
 * Provides the "Shown Tests" setup tab, with one row per test id. Each ShownTestViewModel mirrors
 * whether its id is in the settings' TestsToShow collection and adds or removes it when toggled.
 * An optional default test is stored in the settings. When a removal or reset empties TestsToShow,
 * the tab posts work to the dispatcher that shows one test again, so the list is not left empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.Views;
using System.Windows;

namespace Modules.BaseModule.ViewModels.Setup {
    public class ShownTestsViewModel : BaseSetupTabViewModel {
        private readonly ShownTestSettings m_settings;

        public ShownTestsViewModel(ShownTestSettings settings, IEnumerable<TestId> testIds, bool showDefaultTest = false)
            : base(SettingsResources.ShownTests_Group, "ShownTests", null) {
            m_settings = settings;
            ShowDefaultTest = showDefaultTest;
            // The handler is attached before the rows are built and reacts only to removals and
            // resets.
            m_settings.TestsToShow.AddWeakCollectionChangeHandler(OnTestsToShowCollectionChanged);
            foreach (var testId in testIds)
                TestViewModels.Add(new ShownTestViewModel(testId, m_settings));
            // When the stored default matches none of the listed tests, the first row becomes the
            // default and its id is written to the settings.
            if(ShowDefaultTest && DefaultTest == null)
                DefaultTest = TestViewModels.FirstOrDefault();
        }

        protected override ISettings Settings => m_settings;
        protected override UIElement CreateIcon() => new ModuleIcon();
        protected override UIElement CreateView() => new ShownTestView(this);

        public bool ShowDefaultTest { get; }
        public List<ShownTestViewModel> TestViewModels { get; } = new List<ShownTestViewModel>();

        public ShownTestViewModel DefaultTest {
            get {
                // Null when defaults are switched off or when no row has the stored id.
                return ShowDefaultTest ? TestViewModels.FirstOrDefault(t => t.TestId == m_settings.DefaultTest) : null;
            }
            set {
                // Assignments are ignored when defaults are switched off.
                if(!ShowDefaultTest) return;
                
                SetProperty(value, DefaultTest, () => m_settings.DefaultTest = value.TestId);
            }
        }

        private void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            switch (args.Action) {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Example: rows A and B with only A shown. Unchecking A empties the list, so
                    // B, the first row not among the removed ids, is shown again. It runs later
                    // through BeginInvoke, after the current change completes, and nothing happens
                    // without an application dispatcher.
                    if(!m_settings.TestsToShow.Any()) {
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => {
                            var t = TestViewModels.FirstOrDefault(t => args.OldItems?.Contains(t.TestId) != true);
                            if(t != null) t.IsShown = true;
                        }));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    if(!m_settings.TestsToShow.Any()) {
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => {
                            // After a reset the row may still cache IsShown as true, and the
                            // setter ignores an unchanged value. Toggling it false then true
                            // forces its id back into TestsToShow.
                            var t = TestViewModels.FirstOrDefault();
                            if(t != null) { t.IsShown = false; t.IsShown = true; }
                        }));
                    }
                    break;
            }
        }
    }

    public class ShownTestViewModel : PropertyChangeHelper {
        private readonly string m_name;
        private readonly TestId m_testId;
        private readonly ShownTestSettings m_settings;
        private bool m_isShown;

        public ShownTestViewModel(TestId testId, ShownTestSettings settings) {
            m_testId = testId;
            m_settings = settings;
            m_name = testId.Convert();
            var shortName = testId.Convert("short");
            
            // Example: a test whose full and short names differ is labelled "Full (Short)", and a
            // test whose names are the same shows one name.
            if(m_name != shortName) m_name += " (" + shortName + ")";

            // The initial state is read from the settings once; later changes made to TestsToShow
            // elsewhere are not reflected here.
            m_isShown = m_settings.IsShown(m_testId);
        }

        public TestId TestId => m_testId;
        public string Name => m_name;

        public bool IsShown {
            get => m_isShown;
            set {
                if(value == m_isShown) return;
                m_isShown = value;
                if(m_isShown) {
                    // The Contains check keeps the id from being added twice.
                    if(!m_settings.TestsToShow.Contains(m_testId))
                        m_settings.TestsToShow.Add(m_testId);
                }
                else {
                    m_settings.TestsToShow.Remove(m_testId);
                }
                OnPropertyChanged(nameof(IsShown));
            }
        }

        /// <summary>
        /// Always null.
        /// </summary>
        public IDictionary<object, string> AvailableValueNames => null;
    }
}
